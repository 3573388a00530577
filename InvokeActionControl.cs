/*
 * Schedules deferred actions on the level's logic clock and fires them in LogicUpdate, keyed by
 * the logic tick at which each should run. Create must run first so the static instance is set.
 * Serialize flattens the schedule into tick/action pairs, dropping null and View-type actions, and
 * Deserialize regroups those pairs by tick.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class InvokeActionControl {

   public static InvokeActionControl I { private set; get; }
   public void Create() {
      I = this;
   }
   public Dictionary<int, List<InvokeAction>> invokeActionDict = new Dictionary<int, List<InvokeAction>>();
   public void LogicUpdate() {
      // Due entries are gathered first because removing from the dictionary while enumerating it
      // would throw.
      var removeKeyList = new List<KeyValuePair<int, List<InvokeAction>>>();
      foreach (var data in invokeActionDict) {
         // An entry fires only when its key equals the current tick exactly.
         if (data.Key == Level.I.logicTime) {
            removeKeyList.Add(data);
         }
      }

      foreach (var data in removeKeyList) {
         data.Value.ForEach(a => a?.Invoke());
         invokeActionDict.Remove(data.Key);
      }
   }

   public void Invoke(float _duration, InvokeAction _action) {
      // Flooring converts the duration to whole ticks: 0.25 with RealTimeToLogic 0.1 gives 2.
      var logicTime = Mathf.FloorToInt(_duration / Config_Level.I.RealTimeToLogic);
      // A duration shorter than one tick runs the action at once instead of scheduling it.
      if (logicTime == 0) {
         _action?.Invoke();
         return;
      }
      invokeActionDict.AddItem(Level.I.logicTime + logicTime, _action);
   }
   public Data Serialize() {
      var data = new Data() {
         invokeActionDict = invokeActionDict.SelectMany(_data => _data.Value.Where(a=>a != null && a.type != InvokeActionType.View).Select(a => new SerializableKeyValue<int, InvokeAction.Data>(_data.Key, a.Serialize()))).ToList()
      };
      return data;
   }

   public void Deserialize(Data data) {
      // Pairs that share a tick are merged back into one list for that tick.
      invokeActionDict = data.invokeActionDict.GroupBy(a => a.key).ToDictionary(a => a.Key, a => a.Select(b => InvokeAction.Deserialize(b.value)).ToList());

   }

   [ProtoContract]
   public class Data {
      [ProtoMember(1)] public List<SerializableKeyValue<int, InvokeAction.Data>> invokeActionDict = new List<SerializableKeyValue<int, InvokeAction.Data>>();
   }
}
