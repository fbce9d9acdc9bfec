/*
 * A quest object that fills up as a hero strikes it. Each accepted hit raises Hits, which drives
 * an audio parameter, the success sprite and the OnFillChanged event. Partial progress drops back
 * to zero after ResetTime seconds without a hit. Reaching HitsToFill reports quest progress,
 * persists the result when a node exists, and starts a looping charged sound and shake. A gate
 * without a Persistable child starts out full.
 */
using UnityEngine;
using BELTENIX;
using BELTENIX.World;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Depth;

using System;

using DG.Tweening;

public class ChargeGate : MonoBehaviour, IPausable, IAttackable, IDamageable
{
	const float shakeTimeHit = 0.25f;
	readonly Vector3 shakeStrengthHit = new Vector3(0.075f, 0.075f, 0);
	readonly Vector3 shakeStrengthForever = new Vector3(0.025f, 0.025f, 0);

	public Transform ShakeTarget;
	
	[ItemIDAttribute(typeof(Item))]
	public UnityGuid PowerItemRequiredID;

	public int HitsToFill = 5;
	
	public bool ResetAfterDelay = true;
	public float ResetTime = 3f;
	
	public SpriteRenderer SuccessSprite;
	
	public string QuestKey = "ChargeGate";

	public float RelativeDepthAnchorY;
	
	Persistable persistable;
	int hits;
	float timeSinceLastHit;

	public event Action OnFillChanged;

	public PauseFlags PauseFlags { get { return PauseFlags.World; } }

	public bool IsFull
	{
		get
		{
			return Hits >= HitsToFill;
		}
	}

	public int Hits
	{
		get
		{
			return hits;
		}
		private set
		{
			// Acts only on a change, so setting the same value raises nothing. The audio parameter
			// scales from 0 to 15 with the fill; for example, 2 of 5 hits gives 6.
			if (hits != value)
			{
				hits = value;

                float strength = Mathf.Lerp(0f, 15f, hits / (float)HitsToFill);
                Audio.SetRTPC("Quest_Generator_Charge", strength, gameObject);

				UpdateSuccessSprite();
				
				if (OnFillChanged != null)
				{
					OnFillChanged();
				}
			}
		}
	}

	void Awake()
	{
		PauseStack.Instance.AddPausable(this);

		// The depth anchor keeps its default X but uses RelativeDepthAnchorY, and the children
		// follow the gate's depth.
		DepthInfo depthInfo = gameObject.AddComponent<DepthInfo>();
		depthInfo.ResetAnchor();
		depthInfo.RelativeAnchor = new Vector2(depthInfo.RelativeAnchor.x, RelativeDepthAnchorY);
		depthInfo.ChildrenFollow = true;

        // Set directly because Empty below changes nothing while hits is still 0, so the setter's
        // updates would not run.
        Audio.SetRTPC("Quest_Generator_Charge", 0f, gameObject);
        UpdateSuccessSprite();
		Empty();
	}
	
	void Start()
	{
		persistable = GetComponentInChildren<Persistable>();
		
		if (persistable == null)
		{
			Hits = HitsToFill;
			OnFilled();
		}
	}

	void OnDestroy()
	{
		Audio.PostEvent("Quest_Power_Generator_Loop_Stop", gameObject);
		PauseStack.Instance.RemovePausable(this);
		// The endless shake of a full gate stops with it.
		if (ShakeTarget != null)
		{
			DOTween.Kill(ShakeTarget);
		}
	}
	
	void Update()
	{
		if (ResetAfterDelay)
		{
			timeSinceLastHit += Time.deltaTime;
			
			// A full gate is never reset. Pausing disables the component, which stops Update and
			// with it this timer.
			if (timeSinceLastHit > ResetTime && !IsFull)
			{
				Hits = 0;
			}
		}
	}

	#region IAttackable

	public bool IsValidTarget(DamageType damageType)
	{
		return true;
	}
	
	public AutoTargetDamageKey AutoTargetDamageKey
	{
		get
		{
			return global::AutoTargetDamageKey.Quest;
		}
	}
	
	public bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
	{
		// Any hero attack type other than None is accepted, and Hurt then also requires the
		// attacker to have a Hero component.
		return heroAttackType != Hero.AttackType.None;
	}

	public int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce=0, bool forceHurt = false, bool spawnDeathSpawns = true)
	{
		if (!IsFull)
		{
			Hero hero = attacker.GetComponent<Hero>();

			if (hero != null)
			{
				// An invalid ID means no item is required; otherwise the merged inventory must
				// hold at least one of the item.
				if (!PowerItemRequiredID.IsValid() || Gameplay.Instance.MergedInventory[PowerItemRequiredID] > 0)
				{
                    Audio.PostEvent("Quest_Power_Generator_Hit", gameObject);

					Hits++;
					timeSinceLastHit = 0;
					
					if (ShakeTarget != null)
					{
						ShakeTarget.DOShakePosition(shakeTimeHit, shakeStrengthHit, 500, 180, false);
					}
					
					if (IsFull)
					{
						Audio.PostEvent("Quest_Power_Generator_Fully_Charged", gameObject);

						Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.FillCharge, QuestKey);
						
						// Persists only when the Persistable has a node.
						if (persistable.Node != null)
						{
							persistable.PersistToInventory();
						}
						
						OnFilled();
					}
				}
			}
		}
		
		// Never reports damage.
		return 0;
	}

	#endregion

	public void Empty()
	{
		Hits = 0;
		timeSinceLastHit = 0;
	}

	void OnFilled()
	{
		Audio.PostEvent("Quest_Power_Generator_Loop", gameObject);

		// Loops forever (-1), until OnDestroy kills it.
		if (ShakeTarget != null)
		{
			ShakeTarget.DOShakePosition(1f, shakeStrengthForever, 500, 180, false).SetLoops(-1);
		}
	}

	void UpdateSuccessSprite()
	{
		if (SuccessSprite != null)
		{
			SuccessSprite.enabled = IsFull;
		}
	}

	public void OnPause()
	{
		enabled = false;
	}

	public void OnResume()
	{
		enabled = true;
	}

	#region IAttackable

	Transform IAttackable.transform { get { return transform; } }
	GameObject IAttackable.gameObject { get { return gameObject; } }

	#endregion
}
