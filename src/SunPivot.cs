/*
 * Drives the sun and sky lighting for a round: a pivot is rotated about its Z axis, and that angle
 * selects sky, fog, horizon and sunset colors, scales the sun, stretches its motion-blur trail and
 * decides whether the player stands in shadow. Init must run first to cache scene objects, and
 * ResetRound must supply a WorldDefinition before a playing Update, since Update and
 * UpdateSunColor read worldDef. Gameplay events call AddRotation to queue eased kicks of the
 * angle, which Update plays out on top of the world's constant rotation rate. Timed light
 * overrides sit in a priority-sorted list; UpdateColorOverrides ages their weights each update,
 * and the GetCurrent methods fold them over base values in list order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SunPivot : MonoBehaviour {

	public GameObject mSun;
	public Light mSunLight;
	public MeshRenderer mHorizonObj;
	public Vector3 mHorizonRootObjOffset;
	public MeshRenderer mSunsetSheetObj;
	private Player mPlayer;
	public float rotRate = 5.0f;
	/// <summary>
	/// Temporary extra degrees per second added to the rotation rate, set by DoExtraRot for a
	/// duration; while nonzero, Update skips the shadow bonus for depleted solar energy.
	/// </summary>
	private float extraRotRate = 0.0f;
	
	public SkyColorMoment[] mSkyColors;
	
	public float mBeginRotation = 60.0f;
	
	private bool inShadow = false;
	/// <summary>
	/// Kick state: AddRotation sets the start angle, target and duration, and Update eases from
	/// lerpStartAngles to targetAngles while lerpTimeLeft counts down to zero.
	/// </summary>
	private float lerpTimeLeft = 0.0f;
	private float lerpTimeTotal = 1.0f;
	private float lerpStartAngles = 180.0f;
	private float targetAngles = 180.0f;
    /// <summary>
    /// Sun's X local scale read in Init; the sunset growth in Update is relative to it.
    /// </summary>
    private float startScale = 1.0f;
	public AudioClip sunDropAudio;
	public AudioClip sunRiseAudio;
	
	/// <summary>
	/// Time of the last processed update; Update measures deltaTime from it because it skips
	/// alternate frames.
	/// </summary>
	public float lastUpdateTime = 0.0f;
	
	public float mLineRendererStretchScale = 1.0f;
	
	public float mLightLevel = 1.0f;
	public float SunsetScaleFactor = 2.0f;
	
	/// <summary>
	/// AddColorOverride keeps this ascending by mPriority, so later entries are blended last and
	/// dominate.
	/// </summary>
	public List<LightOverrideInstance> mLightAndColorOverrides = new List<LightOverrideInstance>();
	
	private GlobalFog	fogShader = null;
	
	private LineRenderer mBlurTrailRenderer;
	private Color defaultSunlightColor;
	public Color defaultScreenFadeColor = new Color(1, 1, 1, 0);

    /// <summary>
    /// Exponentially smoothed measured rotation speed in degrees per second, driving the blur
    /// trail.
    /// </summary>
    private float   rotRateSmoothed;

    private WorldDefinition worldDef;
	private Material defaultSkyboxMat;
	
    
	// Use this for initialization
	public void Init() {
		// The fog component is used only when present and enabled; otherwise UpdateSunColor writes
		// fog color to RenderSettings.
		fogShader = (GlobalFog)Camera.main.GetComponent("GlobalFog");
		if (fogShader && !fogShader.enabled) {
			fogShader = null;
		}
		
		// Instantiate copies the skybox material, so tint changes alter the copy rather than the
		// asset; ResetRound falls back to this copy when a world has no sky material.
		defaultSkyboxMat = (Material)Instantiate(RenderSettings.skybox);
		RenderSettings.skybox = defaultSkyboxMat;
		
		mSunLight = GameObject.FindGameObjectWithTag("sunlight").GetComponent<Light>();
		defaultSunlightColor = mSunLight.color;
		mSunLight.color = defaultSunlightColor;
		
		// Brute force get objects we need
		GameObject obj = GameObject.Find("Horizon");
		if (obj) {
			mHorizonObj = obj.GetComponent<MeshRenderer>();
		}
		
		obj = GameObject.Find("SunsetGlow");
		if (obj) {
			mSunsetSheetObj = obj.GetComponent<MeshRenderer>();
		}
		
		mBlurTrailRenderer = mSun.GetComponent<LineRenderer>();
		
		
		GameObject horizonRoot = GameObject.Find("HorizonObjRoot");
		mHorizonRootObjOffset = horizonRoot.transform.position - transform.position;
		
		startScale = mSun.transform.localScale.x;
	}
	
	public void SetPlayer(Player p) {
		mPlayer = p;
	}
	
	public bool InRound() {
		return GameState.Instance().mCurrentState == CurrentGameState.GS_Playing;
	}
    
    public bool SunIsSet() {
        // The sun counts as set once the Z angle reaches the game state's maximum sun angle;
        // Update then forces the light level to zero.
        if (transform.eulerAngles.z >= GameState.Instance().mMaxSunAngle) {
            return true;
        }
        return false;
    }
	
	void Update() {
		if(Time.timeScale <= 0.0f) {
			return; // don't update while paused!
		}
    
		// Runs every other frame (and straight from ResetRound), so deltaTime is measured from
		// lastUpdateTime and spans two frames.
		if (Time.frameCount % 2 != 0 && lastUpdateTime != Time.time)
		{
		    return;
		}
		
		// On the call from ResetRound lastUpdateTime already equals Time.time, so the guard above
		// lets it through and deltaTime is zero: lighting refreshes without advancing the sun.
		float deltaTime = Time.time - lastUpdateTime;
		lastUpdateTime = Time.time;
		
		// Only the pivot registered in GameState updates; any other instance logs and stops.
		if (GameState.Instance().sunPivot != this) {
			Debug.LogError("Uh oh, looks like there's an extra sunPivot!");
			return;
		}
		
		UpdateColorOverrides(deltaTime); // do this first so we can early-exit, as some lighting update functions are skipped in portals.
		
		// Exit if we're in a portal event (shield or portal).
		if (mPlayer && mPlayer.InShieldOrPortalEvent) {
			return;
		}
		
		bool isEditing = GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode;
		if ( GameState.Instance().mCurrentState != CurrentGameState.GS_Playing && !isEditing) {
			return;
		}
		
		if (isEditing) {
			worldDef = GameState.Instance().editor.worldDef;
			if (worldDef == null) {
				return;
			}
			
			float sliderValue = GameState.Instance().editor.sunSliderPct;
			// The editor slider fraction 0..1 maps the angle from the world's begin rotation up to
			// 95 degrees; begin 60 with slider 0.5 gives 77.5.
			float sliderRot = Mathf.Lerp(worldDef.sunBeginRotation, 95, sliderValue);
			transform.rotation = Quaternion.Euler(0, 180, sliderRot);
		}
		
		float sunPowerRot = 0.0f;
		float noSolarPowerRot = 0.0f;
		// Ambient starts from the world default and is halved below when the sun is blocked.
		Color ambDesired = worldDef.ambientLightColorDefault.ToColor();
		if (mPlayer) {
			transform.position = mPlayer.transform.position;
			// Only clouds and buildings can block the sun.
			int layerMask = (1 << GameState.LAYER_CLOUDS) | (1 << GameState.LAYER_BUILDINGS);
			RaycastHit hit = new RaycastHit();
			Vector3 toSun = mSun.transform.position - Camera.main.transform.position;
			float distToSun = toSun.magnitude;
			mPlayer.mRayToSun = new Ray(GameState.Instance().primaryCamera.transform.position, toSun.normalized);
			bool ignShadows = GameState.Instance().worldDef.ignoreShadows;
			// By operator precedence this reads (shadows enabled and a cloud or building between
			// camera and sun) or edit mode, so with a player present edit mode always takes the
			// shadowed lighting.
			if (!ignShadows && Physics.Raycast(GameState.Instance().primaryCamera.transform.position, toSun.normalized, out hit, distToSun, layerMask) || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode) {
				ambDesired *= 0.5f;
				mSunLight.intensity = worldDef.sunLightDefaultIntensity * 0.5f;
                inShadow = true;
                // In shadow the light level is a small nonzero 0.01 unless the sun has set, while
                // open sun gives 1; the player receives the same value.
                mLightLevel = SunIsSet() ? 0.0f : 0.01f;
				mPlayer.CurrentLightLevel = mLightLevel;
				
				// With solar energy depleted in shadow the sun turns 0.75 degrees per second
				// faster, unless a DoExtraRot rate is active.
				if (mPlayer.SolarEnergyDepleted() && extraRotRate == 0.0f) {
					noSolarPowerRot = 0.75f;
				}
				
				
			} else {
    			mSunLight.intensity = worldDef.sunLightDefaultIntensity;
    			inShadow = false;
    			mLightLevel = SunIsSet() ? 0.0f : 1.0f;
				
				mPlayer.CurrentLightLevel = mLightLevel;
				
				noSolarPowerRot = 0.0f;
			}
		}

		ambDesired = GetCurrentAmbientColor(ambDesired);
		RenderSettings.ambientLight = ambDesired;
				
		// Set the skybox
        UpdateSunColor();
		
		// Rotate the sun.
        if (InRound()) {
        	float oldZRotation = this.transform.rotation.eulerAngles.z;
        
            // do the kick rotation
            if (this.lerpTimeLeft > 0) {
                // The weight runs 0 to 1 over lerpTimeTotal and Sqrt front-loads the motion:
                // AddRotation(15, 6) from 60 degrees targets 75, and after 1.5 s the weight is
                // sqrt(0.25) = 0.5, giving 67.5.
                this.lerpTimeLeft = Mathf.Max(this.lerpTimeLeft - deltaTime, 0.0f);
                float interpolationWeight = (this.lerpTimeTotal - this.lerpTimeLeft) / this.lerpTimeTotal;
                interpolationWeight = Mathf.Sqrt(interpolationWeight);
                float newAzAngle = Mathf.Lerp(this.lerpStartAngles, this.targetAngles, interpolationWeight);
                this.transform.rotation = Quaternion.Euler(0.0f, 180.0f, newAzAngle);
            }
            else
            {
                // With no kick running the target follows the current angle, so the next
                // AddRotation adds its delta to where the sun actually is.
                this.targetAngles = this.transform.eulerAngles.z;
            }
			
			// The constant world rate plus bonuses is applied on top of any kick angle set above.
			float totalRotRate = worldDef.sunRotationRate + sunPowerRot + noSolarPowerRot + extraRotRate;
			this.transform.Rotate(0, 0, totalRotRate * deltaTime);
			
			// Sun size grows with the square of GameState's rotation fraction: with
			// SunsetScaleFactor 2 and a fraction of 0.5, percentChange is Lerp(1, 2, 0.25) = 1.25.
			float rotPct = Mathf.Clamp(GameState.Instance().GetRotationPct(), 0, 1);
			rotPct *= rotPct;
			float percentChange = Mathf.Lerp(startScale, startScale * SunsetScaleFactor, rotPct) / startScale;
			mSun.transform.localScale = Vector3.one * startScale * percentChange;
			
			if (deltaTime > 0) {
				// Measured speed is old minus new angle, so forward rotation gives a negative
				// rate; each sample gets weight 5 times deltaTime, about 0.17 at a two-frame
				// deltaTime of 0.033 s.
				float rotDiff = oldZRotation - this.transform.rotation.eulerAngles.z;
				float rotRate = rotDiff / deltaTime;
				float rotSmooth = 5 * deltaTime;
				this.rotRateSmoothed = rotRate * rotSmooth + rotRateSmoothed * (1-rotSmooth);
				
				if (mBlurTrailRenderer) {
					// The trail points opposite the smoothed motion: one end sits a unit on the
					// far side, the other at the rate times mLineRendererStretchScale.
					float boostScale = (-1 * rotRateSmoothed * mLineRendererStretchScale);
					float signScale = -1.0f * Mathf.Sign(boostScale);
					mBlurTrailRenderer.SetPosition(0, new Vector3(signScale, 0, 0));
					mBlurTrailRenderer.SetPosition(1, new Vector3(boostScale, 0, 0));
                    
					// Width reaches full size at 2 degrees per second; 0.5 deg/s gives sqrt(0.25)
					// = 0.5, so 650 times the sun's growth, then clamped to 800..1300.
					float scale = Mathf.Min(1, Mathf.Abs(rotRateSmoothed / 2.0f));
					scale = Mathf.Sqrt(scale);
					
					float suns_scale = 1300 * scale * percentChange;
					mBlurTrailRenderer.SetWidth(Mathf.Clamp(suns_scale, 800, 1300), Mathf.Clamp(suns_scale, 800, 1300));
					
	                
				}
			}
            
            if (mPlayer) {
            	mPlayer.MusicGenerator().NotifySunAngle(this.transform.rotation.eulerAngles.z);
            }
        }
        
		bool ignoreThirdPartyControllers = false;
		
		// Pretty handy for debugging
		if ( Debug.isDebugBuild || ignoreThirdPartyControllers) {
			if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals)) {
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ) {
					mPlayer.UpdateTimeFactor(2.0f);
				} else {
					AddRotation(2, 5);	
				}
			}
			
			if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
					mPlayer.UpdateTimeFactor(0.5f);
				} else {
					AddRotation(-2, 5);
				}
			}
		}
	}
	
	public bool InShadow() {
		return this.inShadow;
	}
	
	void UpdateSunColor() {
		// With no sky keys nothing is updated, including light intensity and fog.
		if (worldDef.skyColors.Count == 0) {
			return;
		}
		
		// Search for the current color:
		int skyColIdx = 0;
		int toSkyColIdx = 0;
		float z = transform.rotation.eulerAngles.z;
		for (int i = 0; i < worldDef.skyColors.Count - 1; ++i) {
			toSkyColIdx++;
			float t = worldDef.skyColors[i + 1].mTime;
			if (t > z) {
				break;
			}
			skyColIdx++;
		}
		
        // Get our interpolation amount.
        float curTime = worldDef.skyColors[skyColIdx].mTime;
        float toTime = worldDef.skyColors[toSkyColIdx].mTime;
        float pctAcross = (z - curTime) / (toTime - curTime);

        Color color = Color.Lerp(worldDef.skyColors[skyColIdx].mSkyColor.ToColor(), worldDef.skyColors[toSkyColIdx].mSkyColor.ToColor(), pctAcross);
        // The skybox tint uses alpha 0; the copy below for fog and horizon is made opaque.
        color.a = 0;
        
        color = GetCurrentSkyColor(color);
        
        mSunLight.intensity = GetCurrentIntensity();
        
        Color sunlightColor = GetCurrentSunlightColor(defaultSunlightColor);
        mSunLight.color = sunlightColor;
        // See http://answers.unity3d.com/questions/365055/setting-skybox-color-and-other-associated-cubestyl.html
        RenderSettings.skybox.SetColor("_Tint", color);
        
        Color fColor = color;
        fColor.a = 1;
        if (fogShader) {
        	fogShader.globalFogColor = fColor;
        }
        else {
        	RenderSettings.fogColor = fColor;
        }

        if (mHorizonObj) {
			// The horizon is tinted just below the fog color by the 0.99 factor.
			Color c = new Color(0.99f, 0.99f, 0.99f, 1);
        	mHorizonObj.material.SetColor("_Color", fColor * c);
        } else {
            Debug.LogWarning("Couldn't find horizon object.");
        }

        // Set the sunset's color.
        Color sunsetColor = Color.Lerp(worldDef.skyColors[skyColIdx].mSunsetColor.ToColor(), worldDef.skyColors[toSkyColIdx].mSunsetColor.ToColor(), pctAcross);
        if (mSunsetSheetObj) {
            
			// A fully transparent interpolated sunset color hides the sunset sheet instead of
			// drawing it.
			if (sunsetColor.a == 0) {
				mSunsetSheetObj.enabled = false;
			} else {
				mSunsetSheetObj.enabled = true;
                mSunsetSheetObj.material.SetColor("_TintColor", sunsetColor);

			}
        }
	}
	
	/// <summary>
	/// Installs the world, picks its sky material or the cached copy, drops every override, puts
	/// the sun at the begin angle and runs one zero-delta Update so lighting applies at once.
	/// </summary>
	public void ResetRound(WorldDefinition world) {
		this.worldDef = world;
		
		if (worldDef.skyMaterial.material) {
			RenderSettings.skybox = worldDef.skyMaterial.material;
		} else {
			RenderSettings.skybox = defaultSkyboxMat;
		}
		
		mLightAndColorOverrides.Clear();
		
		ResetTime();
		
		lastUpdateTime = Time.time;
		Update();
	}
	
	public void BeginRound() {
		// Each round opens with a 15-degree kick over 6 seconds.
		AddRotation(15.0f, 6.0f);
	}
	
	public void EndRound() {
	
	}
	
	public void ResetTime() {
		mBeginRotation = worldDef.sunBeginRotation;
        this.transform.eulerAngles = new Vector3(0, 180.0f, mBeginRotation);
		targetAngles = mBeginRotation;
        lerpTimeLeft = 0;
	}
	
	public void HitPainPowerup() {
        AddRotation(2, 3);
	}
	
	public void GotSpeedBoost() {
        AddRotation(-2.75f, 3);
	}
	
	public void GlancedBuilding() {
		if (!GameState.Instance().worldDef.ignoreShadows) {
			AddRotation(1.5f, 3);
		}
	}
	
	public void AddRotation(float deltaDegrees, float time) {
        // The start is the current angle but the target accumulates, so a kick issued mid-kick
        // extends the earlier target rather than the midpoint.
        lerpStartAngles = this.transform.rotation.eulerAngles.z;
            
        this.targetAngles += deltaDegrees;
        this.lerpTimeLeft = time;
        this.lerpTimeTotal = time;

		// Positive deltas move the sun toward setting and play the drop sound, negative ones the
		// rise sound; either needs mPlayer set through SetPlayer.
		if (deltaDegrees > 0 && sunDropAudio) {
        	mPlayer.MusicGenerator().PlayOneShotFX(sunDropAudio, Camera.main.audio, 1.0f);
		}
        	
		if (deltaDegrees < 0 && sunRiseAudio) {
        	mPlayer.MusicGenerator().PlayOneShotFX(sunRiseAudio, Camera.main.audio, 1.0f);
		}
	}
	
	IEnumerator DoExtraRot(float rate, float duration) {
		extraRotRate = rate;
		yield return new WaitForSeconds(duration);
		extraRotRate = 0;
	}

	public void AddColorOverride(LightOverride overrideParms) {
		// Search for the high water mark:
		int idx = mLightAndColorOverrides.Count;
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; --i) {
			if (mLightAndColorOverrides[i].mOverride.mPriority <= overrideParms.mPriority) {
				break;
			}
			idx--;
		}

		mLightAndColorOverrides.Insert(idx, new LightOverrideInstance(overrideParms));
	}
	
	public void RemoveColorOverride(string tag) {
		// Remove by tag
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; --i) {
			if (mLightAndColorOverrides[i].mOverride.mTag == tag) {
				mLightAndColorOverrides.RemoveAt(i);
				break;
			}
		}
	}
	
	public void UpdateColorOverrides(float deltaTime) {
		RaceTheSunHUD hud = RaceTheSunHUD.Instance();
		
		// Walks backwards so RemoveAt doesn't shift entries not yet visited.
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; --i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			float weight = 1;
			instance.mTimeLeft -= deltaTime;
			// mTimeLeft counts down through zero, and the entry is dropped once it falls past
			// minus its blend-out time.
			if (instance.mTimeLeft < -instance.mOverride.mBlendOutTime) {
				// Remove!
				mLightAndColorOverrides.RemoveAt(i);
			} else {
				// Are we currently blending out?
				if (instance.mTimeLeft < 0 && instance.mOverride.mBlendOutTime > 0) {
					// Blend-out weight falls from 1 to 0: blend-out 2 and mTimeLeft -0.5 give 1.5
					// / 2 = 0.75.
					float timeInBlend = instance.mTimeLeft - -instance.mOverride.mBlendOutTime;
					weight = timeInBlend / instance.mOverride.mBlendOutTime;
				}
				
				// Are we currently blending in?
				float timeIn = instance.mOverride.mDuration - instance.mTimeLeft;
				if (instance.mOverride.mBlendInTime > 0 && timeIn < instance.mOverride.mBlendInTime) {
					float timeInBlend = instance.mOverride.mBlendInTime - timeIn;
					weight = 1 - timeInBlend / instance.mOverride.mBlendInTime;
				}
				instance.mCurrentWeight = weight;
				
				// An active override with visible screen color switches the HUD fade manager on.
				if (weight > 0 && instance.mOverride.mScreenColor.a > 0 && !hud.fadeManager.gameObject.activeSelf) {
					hud.fadeManager.gameObject.SetActive(true);
				}
			}
		}
	}

	
	public Color GetCurrentSkyColor(Color baseColor) {
		// Each sky override lerps the running color toward its own by mBlendWeight times
		// mCurrentWeight; a white override at 0.5 and 1 turns black into mid grey.
		for (int i = 0; i < mLightAndColorOverrides.Count; ++i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			if (instance.mOverride.mOverrideSkyColor) {
				float colorWeight = instance.mOverride.mBlendWeight * instance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, instance.mOverride.mSkyColor.ToColor(), colorWeight);
			}
		}
		return baseColor;
	}
	
	public Color GetCurrentScreenColor(Color baseColor) {
		for (int i = 0; i < mLightAndColorOverrides.Count; ++i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			if (instance.mOverride.mOverrideScreenColor) {
				// When the first entry overrides screen color, the base becomes that color at
				// alpha 0, so the result's alpha equals the combined weight.
				if (i == 0) {
					// A bit strange, but set the first color to
					// be zero alpha (essentially, there's only one pass of color).
					baseColor = instance.mOverride.mScreenColor.ToColor();
					baseColor.a = 0;
				}
				float colorWeight = instance.mOverride.mBlendWeight * instance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, instance.mOverride.mScreenColor.ToColor(), colorWeight);
			}
		}
		return baseColor;
	}
	
	public Color GetCurrentAmbientColor(Color baseColor) {
		for (int i = 0; i < mLightAndColorOverrides.Count; ++i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			if (instance.mOverride.mOverrideAmbientColor) {
				float colorWeight = instance.mOverride.mBlendWeight * instance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, instance.mOverride.mAmbientColor.ToColor(), colorWeight);
			}
		}
		return baseColor;
	}
	
	public Color GetCurrentSunlightColor(Color baseColor) {
		for (int i = 0; i < mLightAndColorOverrides.Count; ++i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			if (instance.mOverride.mOverrideSunColor) {
				float colorWeight = instance.mOverride.mBlendWeight * instance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, instance.mOverride.mSunColor.ToColor(), colorWeight);
			}
		}
		return baseColor;
	}
	
	public float GetCurrentIntensity() {
		// Starts from the world default and folds sun-intensity overrides in list order like the
		// color getters.
		float intensity = worldDef.sunLightDefaultIntensity;
		for (int i = 0; i < mLightAndColorOverrides.Count; ++i) {
			LightOverrideInstance instance = mLightAndColorOverrides[i];
			if (instance.mOverride.mOverrideSunIntensity) {
				float colorWeight = instance.mOverride.mBlendWeight * instance.mCurrentWeight;
				intensity = Mathf.Lerp(intensity, instance.mOverride.mSunIntensity, colorWeight);
			}
		}
		return intensity;
	}
}
