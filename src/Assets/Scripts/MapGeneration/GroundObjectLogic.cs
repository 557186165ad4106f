/*
 * Extends ObjectLogic with a ground start point and end point, both zero by default.
 */
using UnityEngine;

public class GroundObjectLogic : ObjectLogic
{
    [SerializeField]
    public Vector3 groundStartPoint = Vector2.zero;
    [SerializeField]
    public Vector3 groundEndPoint = Vector2.zero;

}
