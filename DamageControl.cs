/*
 * Applies damage from a provider to a receiver and shows a "Miss" popup when a hit is blocked.
 * Damage checks that both sides are alive and converts raw damage into an armoured integer. Unit
 * immunities and modifiers may then change or cancel it. After that it hurts and logs the target,
 * may rebound a share to the source, pushes the target, notifies the source and handles death. It
 * returns the damage dealt, or 0 when blocked.
 */
using TMPro;
using UnityEngine;

public class DamageControl
{
    /// <summary>
    /// Takes a pooled popup and places it one unit back along the unit's view rotation, plus a
    /// random offset of up to 0.5, turned to face the main camera.
    /// </summary>
    public static void MissView(UnitBase _unit)
    {
        ObjectPoolManager.Instance.Get<Anim>(Art_Level.I.damageNumAnimPrefab).OnEnable(delegate (Anim _anim)
        {
            _anim.transform.position = _unit.unitLinker.GetCenterViewPos() + _unit.unitLinker.GetViewRotation() * (-Vector3.forward + Level.I.levelRandom.NextOffset(Level.I.rogueRandom.Range(0f, 0.5f)));
            _anim.transform.rotation = Camera.main.transform.localRotation;
            TextMeshPro missText = _anim.GetComponentInChildren<TextMeshPro>();
            missText.text = "Miss";
            missText.color = Color.white;
        });
    }

    public static int Damage(IDamageProvider _source, IDamageReceiver _target, float _originalDamage, DamageSourceType _damageSourceType, Vector2? _forceDir = null, bool _withoutView = false)
    {
        // A null source counts as alive, so sourceless damage still applies.
        if ((_source?.LifeStatus ?? LifeStatus.Alive) != LifeStatus.Alive || _target.LifeStatus != LifeStatus.Alive)
        {
            return 0;
        }
        // Armour divides the damage and the result is at least 1. For example, 10 against armour 4
        // gives 2.5, which Mathf.RoundToInt rounds to the even value 2.
        int num = Mathf.Max(1, Mathf.RoundToInt(_originalDamage / _target.GetArmor()));
        UnitBase unitBase = _target as UnitBase;
        if (unitBase != null)
        {
            if (unitBase.unitLinker.CantNotBeDamaged())
            {
                return 0;
            }
            DamageSourceType[] immuneDamageSourceTypes = unitBase.unitLinker.immuneDamageSourceTypes.ToArray();
            for (int i = 0; i < immuneDamageSourceTypes.Length; i++)
            {
                // HasFlag is true when an immune entry contains every flag of the incoming type,
                // so a broader immunity also blocks narrower types.
                if (immuneDamageSourceTypes[i].HasFlag(_damageSourceType))
                {
                    MissView(unitBase);
                    return 0;
                }
            }
            // A unit source applies each damage-to-unit modifier whose selector matches the
            // target, each on the previous result. A buff source is cancelled if the target is
            // immune to that buff's config.
            switch (_source)
            {
                case UnitBase sourceUnit:
                    {
                        foreach (var (selector, modifier) in sourceUnit.unitLinker.damageToUnitDict)
                        {
                            if (unitBase.SelectUnit(selector))
                            {
                                num = modifier.Modify(num);
                            }
                        }
                        break;
                    }
                case Buff buff:
                    {
                        foreach (var (config, _) in unitBase.unitLinker.immuneBuffDamageDict)
                        {
                            if (buff.config == config)
                            {
                                MissView(unitBase);
                                return 0;
                            }
                        }
                        break;
                    }
            }
        }
        _target.OnHurt(_source, num, _damageSourceType, _withoutView);
        if (unitBase != null)
        {
            // Only these damage types, plus Hungry, write to the target's event log.
            switch (_damageSourceType)
            {
                case DamageSourceType.Fight:
                case DamageSourceType.Buff:
                case DamageSourceType.Feature:
                case DamageSourceType.NaturalDisaster:
                case DamageSourceType.Ritual:
                case DamageSourceType.Rebound:
                    {
                        LocalizeText hurtText = Config_LocalizedText.I.hurt.Text;
                        hurtText.AddSubText("Source", _source.DisplayName);
                        hurtText.AddSubText("Damage", new LocalizeText
                        {
                            content = num.ToString() ?? ""
                        });
                        unitBase.unitLinker.animalHandler?.LogEvent(hurtText);
                        break;
                    }
                case DamageSourceType.Hungry:
                    {
                        LocalizeText localizeText = Config_LocalizedText.I.hungryHurt.Text;
                        localizeText.AddSubText("Damage", new LocalizeText
                        {
                            content = num.ToString() ?? ""
                        });
                        unitBase.unitLinker.animalHandler?.LogEvent(localizeText);
                        break;
                    }
            }
            // Rebound damage never rebounds again, which stops two rebounding units from bouncing
            // hits back and forth. Self-damage and sources that can't be damaged are also skipped.
            if (_damageSourceType != DamageSourceType.Rebound && unitBase.unitLinker.damageReboundRatio > 0f && _target != _source && _source is IDamageReceiver damageReceiver)
            {
                // The rebound sends the original unarmoured damage, scaled by the rebound ratio, back
                // to the source, pushing the opposite way.
                Damage(_target as IDamageProvider, damageReceiver, _originalDamage * unitBase.unitLinker.damageReboundRatio, DamageSourceType.Rebound, _forceDir.HasValue ? new Vector2?(-_forceDir.GetValueOrDefault()) : ((Vector2?)null));
            }
        }
        // Without _forceDir the direction stays zero and the target gets no push. A zero _forceDir
        // is replaced by a random direction, and any direction is then turned by up to 30 degrees
        // either way.
        Vector2 direction = Vector2.zero;
        if (_forceDir.HasValue)
        {
            direction = _forceDir.Value.normalized;
            if (direction == Vector2.zero)
            {
                direction = Quaternion.Euler(0f, 0f, Level.I.levelRandom.Range(0f, 360f)) * Vector2.right;
            }
        }
        direction = Quaternion.Euler(0f, 0f, Level.I.levelRandom.Range(-30f, 30f)) * direction;
        // The push is (damage - threshold) * damageToForce, capped at maxForce. For example,
        // damage 8, threshold 5 and damageToForce 0.5 give 1.5.
        _target.AddForce(direction * Mathf.Min((float)(num - Config_Level.I.forceDamageThreshold) * Config_Level.I.damageToForce, Config_Level.I.maxForce));
        // Hungry damage does not credit the source with OnDamage, but a kill still reaches OnKill.
        if (_source != null && _damageSourceType != DamageSourceType.Hungry)
        {
            _source.OnDamage(_target, num);
        }
        // Hp is read after OnHurt. OnKill and the pagan-kill guide step run before Dying.
        if (_target.Hp <= 0)
        {
            if (_source != null)
            {
                _source.OnKill(_target);
            }
            if (unitBase != null && (_damageSourceType == DamageSourceType.GodAbility || _damageSourceType == DamageSourceType.NaturalDisaster))
            {
                AttributeHandler attributeHandler = unitBase.unitLinker.attributeHandler;
                if (attributeHandler != null && attributeHandler.currentFaith != null && attributeHandler.currentFaith.IsPaganism)
                {
                    Level.I.CompleteGuide(GuideType.KillPaganism);
                }
            }
            _target.Dying(_damageSourceType, _withoutView);
        }
        return num;
    }
}
