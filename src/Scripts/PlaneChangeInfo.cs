using System.Collections.Generic;

using UnityEngine;



/// <summary>
/// A class that holds info about an object on a plane that needs to be adjusted on layer change.
/// </summary>
public class PlaneChangeInfo
{
	/// <summary>
	/// The index of the sorting layer this object is on.
	/// </summary>
	public int sortingLayerIndex;

	/// <summary>
	/// A class that holds info as to how it's sprite renders have to be changed.
	/// </summary>
	public class SpriteRendererPlaneChangeInfo : PlaneChangeInfo
	{
		/// <summary>
		/// The spriteRenderer on this info class.
		/// </summary>
		public SpriteRenderer spriteRenderer
		{
			get;
			protected set;
		}
		/// <summary>
		/// The base colour of the object.
		/// </summary>
		public Color baseColour;
		/// <summary>
		/// The colour that is adjusted to use alpha as depth instead of actual transparency.
		/// </summary>
		public Color depthAdjustedColour;

		/// <param name="newSpriteRenderer">The spriteRenderer on this info class.</param>
		public SpriteRendererPlaneChangeInfo(SpriteRenderer newSpriteRenderer)
		{
			spriteRenderer = newSpriteRenderer;
			// The colour is captured once here, so later changes to the renderer's colour are not
			// reflected in baseColour.
			baseColour = spriteRenderer.color;

			// Without a break the last matching layer wins, and if no layer id matches,
			// sortingLayerIndex keeps its default of 0.
			for (int i = 0; i < GameLogic.instance.sortingLayers.Length; i++)
			{
				if (GameLogic.instance.sortingLayers[i].id == spriteRenderer.sortingLayerID)
				{
					sortingLayerIndex = i;
				}
			}
		}
	}

	/// <summary>
	/// A class that holds info as to how it's sprite mask have to be changed.
	/// </summary>
	public class SpriteMaskPlaneChangeInfo : PlaneChangeInfo
	{
		/// <summary>
		/// The spriteMask on this info class.
		/// </summary>
		public SpriteMask spriteMask
		{
			get;
			protected set;
		}

		public int backSortingLayerIndex;
		public int frontSortingLayerIndex;

		public SpriteMaskPlaneChangeInfo(SpriteMask newSpriteMask)
		{
			spriteMask = newSpriteMask;

			for (int i = 0; i < GameLogic.instance.sortingLayers.Length; i++)
			{
				if (GameLogic.instance.sortingLayers[i].id == newSpriteMask.sortingLayerID)
				{
					sortingLayerIndex = i;
				}

				// All three indices are found in one pass over the layers; any id with no matching
				// layer leaves its index at 0.
				if (GameLogic.instance.sortingLayers[i].id == newSpriteMask.backSortingLayerID)
				{
					backSortingLayerIndex = i;
				}

				if (GameLogic.instance.sortingLayers[i].id == newSpriteMask.frontSortingLayerID)
				{
					frontSortingLayerIndex = i;
				}
			}
		}
	}

	/// <summary>
	/// A class that holds info as to how it's particle systems renders have to be changed.
	/// </summary>
	public class ParticleSystemPlaneChangeInfo : PlaneChangeInfo
	{
		/// <summary>
		/// Must equal the number of cases in the switch below: 0 start colour, 1 colour by speed, 2
		/// colour over lifetime, 3 trail colour over lifetime, 4 trail colour over trail.
		/// </summary>
		static int colourAmount = 5;

		/// <summary>
		/// The particleSystem on this info class.
		/// </summary>
		public ParticleSystem particleSystem
		{
			get;
			protected set;
		}
		/// <summary>
		/// The partilceSystemRenderer on this info class.
		/// </summary>
		public ParticleSystemRenderer particleSystemRenderer
		{
			get;
			protected set;
		}
		/// <summary>
		/// The base colours of the particle system.
		/// </summary>
		public List<Color>[] baseColours;
		/// <summary>
		/// The colours that are adjusted to use alpha as depth instead of actual transparency.
		/// </summary>
		public List<Color>[] depthAdjustedColours;

		public ParticleSystemPlaneChangeInfo(ParticleSystem newParticleSystem)
		{
			particleSystem = newParticleSystem;
			particleSystemRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
			
			baseColours = new List<Color>[colourAmount];

			for (int i = 0; i < GameLogic.instance.sortingLayers.Length; i++)
			{
				if (GameLogic.instance.sortingLayers[i].id == particleSystemRenderer.sortingLayerID)
				{
					sortingLayerIndex = i;
				}
			}

			for (int i = 0; i < colourAmount; i++)
			{
				baseColours[i] = new List<Color>();
				ParticleSystem.MinMaxGradient colourTypeReference = null;

				switch (i)
				{
					case 0:
						ParticleSystem.MainModule mainModule = particleSystem.main;
						colourTypeReference = mainModule.startColor;
						break;
					case 1:
						ParticleSystem.ColorBySpeedModule colourBySpeedModule = particleSystem.colorBySpeed;
						colourTypeReference = colourBySpeedModule.color;
						break;
					case 2:
						ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = particleSystem.colorOverLifetime;
						colourTypeReference = colorOverLifetimeModule.color;
						break;
					case 3:
						ParticleSystem.TrailModule trailsModuleLifetime = particleSystem.trails;
						colourTypeReference = trailsModuleLifetime.colorOverLifetime;
						break;
					case 4:
						ParticleSystem.TrailModule trailsModuleTrail = particleSystem.trails;
						colourTypeReference = trailsModuleTrail.colorOverTrail;
						break;
					default:
						Debug.Log("<color=#FFAA00FF>Trying to get ParticleSystem colours of invalid module.</color>");
						break;
				}

				// Each list is laid out as color, colorMin, colorMax, then the keys of gradient,
				// gradientMin and gradientMax, each only if non-null. For example, a 2-key
				// gradient and a 3-key gradientMax give 3 + 2 + 3 = 8 entries, so code writing
				// colours back must read them in this same order.
				baseColours[i].Add(colourTypeReference.color);
				baseColours[i].Add(colourTypeReference.colorMin);
				baseColours[i].Add(colourTypeReference.colorMax);

				if (colourTypeReference.gradient != null)
				{
					foreach (GradientColorKey colourKey in colourTypeReference.gradient.colorKeys)
					{
						baseColours[i].Add(colourKey.color);
					}
				}

				if (colourTypeReference.gradientMin != null)
				{
					foreach (GradientColorKey colourKey in colourTypeReference.gradientMin.colorKeys)
					{
						baseColours[i].Add(colourKey.color);
					}
				}

				if (colourTypeReference.gradientMax != null)
				{
					foreach (GradientColorKey colourKey in colourTypeReference.gradientMax.colorKeys)
					{
						baseColours[i].Add(colourKey.color);
					}
				}
			}

			depthAdjustedColours = new List<Color>[colourAmount];

			// The adjusted lists start as element-wise copies, so their length and order match
			// baseColours. Color is a struct, so editing one list never changes the other.
			for (int i = 0; i < colourAmount; i++)
			{
				depthAdjustedColours[i] = new List<Color>();

				foreach (Color colour in baseColours[i])
				{
					depthAdjustedColours[i].Add(colour);
				}
			}
		}
	}

	/// <summary>
	/// A class that holds info as to how it's trail renderer on this class.
	/// </summary>
	public class TrailRendererPlaneChangeInfo : PlaneChangeInfo
	{
		/// <summary>
		/// The trailRenderer on this info class.
		/// </summary>
		public TrailRenderer trailRenderer
		{
			get;
			protected set;
		}
		/// <summary>
		/// The base colours of the trail renderer.
		/// </summary>
		public List<Color> baseColours;
		/// <summary>
		/// The colours that are adjusted to use alpha as depth instead of actual transparency.
		/// </summary>
		public List<Color> depthAdjustedColours;

		public TrailRendererPlaneChangeInfo(TrailRenderer newTrailRenderer)
		{
			trailRenderer = newTrailRenderer;
			baseColours = new List<Color>();
			// Order is startColor, endColor, then the gradient key colours; depthAdjustedColours
			// mirrors this layout.
			baseColours.Add(trailRenderer.startColor);
			baseColours.Add(trailRenderer.endColor);

			for (int i = 0; i < GameLogic.instance.sortingLayers.Length; i++)
			{
				if (GameLogic.instance.sortingLayers[i].id == trailRenderer.sortingLayerID)
				{
					sortingLayerIndex = i;
				}
			}

			if (trailRenderer.colorGradient != null)
			{
				foreach (GradientColorKey colourKey in trailRenderer.colorGradient.colorKeys)
				{
					baseColours.Add(colourKey.color);
				}
			}

			depthAdjustedColours = new List<Color>();

			foreach (Color colour in baseColours)
			{
				depthAdjustedColours.Add(colour);
			}
		}
	}
}
