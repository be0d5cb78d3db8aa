/*
 * Drives a HUD gauge of liquid levels. Awake caches the child rect transforms, gives each liquid
 * image its own material copy and collects four stage lights. Each OnUpdate maps the wave system's
 * target level (as oil, smoothed) and the current water level into pixel heights, resizes the
 * liquid bars and sets texture scales so only the filled part shows. It then moves the lit stage
 * light when the level time stage changes. OnStart resets the oil level and the stage to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaterMeter : MonoBehaviourSingleton<WaterMeter>
{
	/// <summary>
	/// Pixel bounds of the liquid inside the source texture, whose full height is
	/// OriginalTextureHeight; heights are worked out in these units and then scaled to the widget.
	/// </summary>
	private float			m_liquidBottom		= 10.0f;				// Offset in the texture of the widget.
	private float			m_liquidTop			= 380.0f;
	private	float			m_widgetHeight		= 0.0f;
	private	RectTransform	m_parentTransform	= null;
	private	RectTransform	m_oilGreenTransform	= null;
	private	RectTransform	m_oilFoamTransform	= null;
	private	RectTransform	m_waterBlueTransform = null;
	private	RectTransform	m_waterGreenTransform = null;
	private	RectTransform	m_waterFoamTransform = null;
	private Material		m_oilGreenMaterial	= null;
	private Material		m_waterBlueMaterial	= null;
	private Material		m_waterGreenMaterial = null;
	private Material		m_waterFoamMaterial	= null;
	private GameObject[]	m_lights			= null;
	private float			m_waterFoamSize		= 0.0f;
	private	float			m_oilLevel			= 0.0f;
	private int				m_timeIndex			= 0;

	private	const float		OriginalTextureHeight	= 434.0f;

	private void Awake()
	{
		m_parentTransform = GetComponent<RectTransform>();
		m_widgetHeight = m_parentTransform.rect.height;
		m_oilGreenTransform = transform.Find("WaterMeterOilGreen").GetComponent<RectTransform>();
		m_oilFoamTransform = transform.Find("WaterMeterOilFoam").GetComponent<RectTransform>();
		m_waterBlueTransform = transform.Find("WaterMeterWaterBlue").GetComponent<RectTransform>();
		m_waterGreenTransform = transform.Find("WaterMeterWaterGreen").GetComponent<RectTransform>();
		m_waterFoamTransform = transform.Find("WaterMeterWaterFoam").GetComponent<RectTransform>();

		// Instantiate materials to be able to change properties.
		m_oilGreenMaterial = m_oilGreenTransform.gameObject.GetComponent<Image>().material;
		// The copy means texture scale and offset changes affect only this widget, not the shared
		// material asset.
		m_oilGreenMaterial = Instantiate<Material>(m_oilGreenMaterial);
		m_oilGreenTransform.gameObject.GetComponent<Image>().material = m_oilGreenMaterial;

		m_waterBlueMaterial = m_waterBlueTransform.gameObject.GetComponent<Image>().material;
		m_waterBlueMaterial = Instantiate<Material>(m_waterBlueMaterial);
		m_waterBlueTransform.gameObject.GetComponent<Image>().material = m_waterBlueMaterial;

		m_waterGreenMaterial = m_waterGreenTransform.gameObject.GetComponent<Image>().material;
		m_waterGreenMaterial = Instantiate<Material>(m_waterGreenMaterial);
		m_waterGreenTransform.gameObject.GetComponent<Image>().material = m_waterGreenMaterial;

		m_waterFoamMaterial = m_waterGreenTransform.gameObject.GetComponent<Image>().material;
		m_waterFoamMaterial = Instantiate<Material>(m_waterFoamMaterial);
		m_waterFoamTransform.gameObject.GetComponent<Image>().material = m_waterFoamMaterial;
		// The foam's authored height is kept as the full size that UpdateWaterLevels crops.
		m_waterFoamSize = m_waterFoamTransform.sizeDelta.y;

		m_lights = new GameObject[4];
		m_lights[0] = transform.FindChild("WaterMeterLight0").gameObject;
		m_lights[1] = transform.FindChild("WaterMeterLight1").gameObject;
		m_lights[2] = transform.FindChild("WaterMeterLight2").gameObject;
		m_lights[3] = transform.FindChild("WaterMeterLight3").gameObject;
	}

	public void OnStart()
	{
		m_oilLevel = 0.0f;
		m_timeIndex = 0;

		for (int i = 0; i < m_lights.Length; ++i)
		{
			m_lights[i].SetActive(i == m_timeIndex);
		}
	}

	public void OnUpdate()
	{
		UpdateWaterLevels();
		UpdateTiming();
	}

	private void UpdateWaterLevels()
	{
		// Levels from -6 to 5 map onto the liquid pixel range, clamped at both ends.
		float minLevel = -6.0f;
		float maxLevel = 5.0f;
		float liquidRange = m_liquidTop - m_liquidBottom;

		// Bottom-left corner of the widget's rect, used as the base for the foam positions.
		Vector2 worldBottom = new Vector2(m_parentTransform.rect.xMin, m_parentTransform.rect.yMin);

		// Oil.
		float oilTarget = WaveGenerator.WaterLevelTarget;
		// Oil catches up faster the further behind it is; e.g. a gap of 5.5 gives a speed of 1 +
		// 0.5 * 50 = 26.
		float oilSpeed = 1.0f + (Mathf.Abs(oilTarget - m_oilLevel) / (maxLevel - minLevel)) * 50.0f;
		Utils.BlendValueToTarget(ref m_oilLevel, oilTarget, oilSpeed);
		float oilNormalized = Mathf.Clamp01((m_oilLevel - minLevel) / (maxLevel - minLevel));
		// E.g. level -0.5 normalizes to 0.5, giving 10 + 370 * 0.5 = 195 texture pixels, or 97.5
		// on a widget 217 high.
		float oilHeight = m_liquidBottom + (liquidRange * oilNormalized);
		oilHeight *= m_widgetHeight / OriginalTextureHeight;

		Vector2 oilTop = new Vector2(0.0f, oilHeight);
		m_oilFoamTransform.localPosition = worldBottom + oilTop;	// Foam sticks out on the top.
		m_oilGreenTransform.sizeDelta = oilTop;
		m_oilGreenMaterial.mainTextureScale = new Vector2(1.0f, oilHeight / m_widgetHeight);	// Repeat bottom mainly.

		// Water blue.
		float waterTarget = Water.GetWaterLevel();
		// Unlike the oil, the water bar follows the current level directly, with no smoothing.
		float waterNormalized = Mathf.Clamp01((waterTarget - minLevel) / (maxLevel - minLevel));
		float waterHeight = m_liquidBottom + (liquidRange * waterNormalized);
		waterHeight *= m_widgetHeight / OriginalTextureHeight;
		Vector2 waterTop = new Vector2(0.0f, waterHeight);
		m_waterBlueTransform.sizeDelta = waterTop;
		m_waterBlueMaterial.mainTextureScale = new Vector2(1.0f, waterHeight / m_widgetHeight);	// Repeat bottom mainly.

		float foamOffset = 24.0f;	// set experimentally.
		m_waterFoamTransform.localPosition = worldBottom + new Vector2(0.0f, waterHeight + foamOffset);	// Foam sticks out on the top.
		float foamMask = m_waterFoamSize;
		// Near the bottom the foam is cut to the distance between its position and the widget
		// bottom, and scale and offset then show only its top part; e.g. foam size 40 with water
		// height 6 gives mask 30, scale 0.75 and offset 0.25.
		if (waterHeight + foamOffset - foamMask < 0.0f)
		{
			foamMask = waterHeight + foamOffset;
		}
		m_waterFoamTransform.sizeDelta = new Vector2(0.0f, foamMask);
		m_waterFoamMaterial.mainTextureScale = new Vector2(1.0f, foamMask / m_waterFoamSize);
		m_waterFoamMaterial.mainTextureOffset = new Vector2(0.0f, 1.0f - foamMask / m_waterFoamSize);

		// Water green.
		float waterGreenHeight = Mathf.Min(waterHeight, oilHeight);
		// The green water layer fills only up to the lower of the water and oil heights.
		m_waterGreenTransform.sizeDelta = new Vector2(0.0f, waterGreenHeight);
		m_waterGreenMaterial.mainTextureScale = new Vector2(1.0f, waterGreenHeight / m_widgetHeight);	// Repeat bottom mainly.
	}

	private void UpdateTiming()
	{
		float factor = Game.instance.m_progression.GetLevelTimeFactor();
		int timeIndex = Game.instance.m_progression.GetLevelTimeStage();

		if (m_timeIndex != timeIndex)
		{
			// A stage within the four lights moves the lit one; a later stage leaves the current
			// light on and plays the seagull call instead.
			if (timeIndex < m_lights.Length)
			{
				m_lights[m_timeIndex].SetActive(false);
				m_timeIndex = timeIndex;
				m_lights[m_timeIndex].SetActive(true);
			}
			else
			{
				m_timeIndex = timeIndex;
				AudioManager.instance.PlaySound(SoundID.SeagulCall, 1.0f, 0.5f);
			}

			// Every stage change also plays the steam burst with the time factor passed in, and
			// shakes the meter.
			AudioManager.instance.PlaySound(SoundID.SteamBurst, factor, -0.5f);

			GetComponent<Shaker>().Shake();
		}
	}

	public bool IsActive()
	{
		return this.m_parentTransform.gameObject.activeSelf;
	}

	public void SetActive(bool active)
	{
		this.m_parentTransform.gameObject.SetActive(active);
	}
}
