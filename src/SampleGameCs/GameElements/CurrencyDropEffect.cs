/*
 * Animates a currency pickup. The icon, chosen by currency type, scatters to a random offset, hops
 * up and bounces down, and grows to 1.5 times its size. After one second the icon fades out and
 * particles play. A floating amount label then appears, rises 80 units and fades over 1.5 seconds,
 * and the object returns to the pool. Sprite ids are looked up by name on the first Activate and
 * cached in static fields that all instances share, so later calls skip the name lookups.
 */
using System;
using System.Collections;
using UnityEngine;
using Prime31;
using TMPro;

public class CurrencyDropEffect : SolvaraMonoBehaviour
{
	public enum CurrencyType
	{
		Coin,
		Orb,
		Gem,
		EventToken,
		GreenCoin,
	}

	[SerializeField]
	tk2dSprite _sprite;
	[SerializeField]
	ParticleSystem _particle;
	[SerializeField]
	GameObject _floatingAmtGO;
	[SerializeField]
	Transform _floatingAmtTransform;
	[SerializeField]
	TextMeshPro _amtText;
	[SerializeField]
	tk2dSprite _floatingAmtSprite;

	static int _coinSpriteId = -1;
	static int _orbSpriteId = -1;
	static int _gemSpriteId = -1;
	static int _eventTokenSpriteId = -1;

	public void Activate(CurrencyType type, float amount, float dropHeight)
	{
		// The coin id works as the "not cached yet" flag for all four ids. The event token sprite
		// name is read from user data only at this first lookup.
		if (_coinSpriteId < 0)
		{
			_coinSpriteId = _sprite.GetSpriteIdByName("iconCurrencyCoins");
			_orbSpriteId = _sprite.GetSpriteIdByName("iconCurrencyOrbs");
			_gemSpriteId = _sprite.GetSpriteIdByName("iconCurrencyGems");
			_eventTokenSpriteId = _sprite.GetSpriteIdByName(PersistentDataController.Instance.User.EventTokenSprite);
		}
		if (type == CurrencyType.Gem)
		{
			_sprite.SetSprite(_gemSpriteId);
			_floatingAmtSprite.SetSprite(_gemSpriteId);
		}
		else if (type == CurrencyType.Orb)
		{
			_sprite.SetSprite(_orbSpriteId);
			_floatingAmtSprite.SetSprite(_orbSpriteId);
		}
		else if (type == CurrencyType.EventToken)
		{
			_sprite.SetSprite(_eventTokenSpriteId);
			_floatingAmtSprite.SetSprite(_eventTokenSpriteId);
		}
		else
		{
			_sprite.SetSprite(_coinSpriteId);
			_floatingAmtSprite.SetSprite(_coinSpriteId);
		}
		
		Vector3 pos = _floatingAmtSprite.transform.localPosition;
		_amtText.text = amount.ToString();
		// The label icon's x is set to half of the measured width of the amount text.
		pos.x = Utility.CalculateTextWidth(_amtText, _amtText.text) / 2;
		_floatingAmtSprite.transform.localPosition = pos;

		// The label's rise is added to its current position, so a pooled instance must be put back
		// at zero, or each reuse would start higher.
		_floatingAmtTransform.localPosition = Vector3.zero;
		_floatingAmtGO.SetActive(false);
		
		this.StartCoroutine(AnimationCoroutine(dropHeight));
	}

	IEnumerator AnimationCoroutine(float dropHeight)
	{
		// The hop height varies from 0.75 to 1.25 times dropHeight. The scatter offset is a random
		// point within a circle of radius dropHeight.
		float upHeight = dropHeight * UnityEngine.Random.Range(0.75f, 1.25f);
		var delta = (Vector3)(UnityEngine.Random.insideUnitCircle * dropHeight);
		// scatter away and down
		Go.to(transform, 1.0f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(delta)));
		Go.to(transform, 0.25f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, upHeight, 0))).setEaseType(EaseType.CircOut));
		// The fall starts when the rise ends and covers the rise plus dropHeight. For example,
		// with dropHeight 40 and a hop of 50, the icon goes up 50 and then down 90, ending 40
		// below its start plus the scatter offset.
		Go.to(transform, 0.75f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -upHeight - dropHeight, 0))).setEaseType(EaseType.BounceOut).setDelay(0.25f));

		// The icon's color and scale are reset because the last run faded it to transparent.
		_sprite.color = Color.white;
		_sprite.scale = Vector3.zero;
		Go.to(_sprite, 1.0f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one * 1.5f)).setEaseType(EaseType.CircOut));
		
		yield return new WaitForSeconds(1.0f);
		
		Go.to(_sprite, 0.1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
		_particle.Play();
		_floatingAmtGO.SetActive(true);
		Go.to(_floatingAmtTransform, 1.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, 80, 0))).setEaseType(EaseType.QuintOut));
		// Fades the alpha of the label's text and sprites from 1 to 0 over 1.5 seconds, so they
		// are gone when the object is recycled.
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_floatingAmtGO, 1.5f, 1f, 0f, null, 0f, true, EaseType.QuintIn);
		yield return new WaitForSeconds(1.5f);

		ObjectPoolManager.RecycleToPool(this.gameObject);
	}
}
