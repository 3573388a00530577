/*
 * Editor helpers for listing animation state names, plus an extension that plays an Animator state
 * and calls back when it ends.
 */
using GameModules.UIModule;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UIExtend
{

    /// <summary>
    /// 获取动作机中所有动作名
    /// </summary>
    /// <returns></returns>
    public static List<string> GetAnimStateNames(Animator _animator)
    {
        if (_animator == null)
        {
            return GetStateNames(null);
        }
        return GetStateNames(_animator.runtimeAnimatorController);
    }

    /// <summary>
    /// 获取动作机中所有动作名
    /// </summary>
    /// <returns></returns>
    public static List<string> GetStateNames(RuntimeAnimatorController _animatorController)
    {
        var r = new List<string>();
        r.Add("");
        return r;
    }


    public static void PlayAnimation(this Animator _animator, string _animStateName, Action _onEnd)
    {
        // The coroutine runs on the first MonoBehaviour found on the Animator's GameObject.
        _animator.GetComponent<MonoBehaviour>().StartCoroutine(OnAnimPlay());

        IEnumerator OnAnimPlay()
        {
            _animator.Play(_animStateName, 0, 0);
            // Two frames pass so the Animator reports the new state before it is checked.
            yield return 0;
            yield return 0;

            yield return new WaitUntil(() =>
            {
                AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                // Ends when another state takes over or one full play of this state has elapsed.
                return (!stateInfo.IsName(_animStateName)) || stateInfo.normalizedTime >= 1;
            });

            _onEnd?.Invoke();
        }
    }
}
