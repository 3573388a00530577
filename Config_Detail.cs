using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Detail")]
public class Config_Detail : ScriptableObject, II2DatasHolder
{
    public string displayName;
    [TextArea] public string description;
    public List<Config_Detail> refDetails;

    public virtual LocalizeText DisplayName => new LocalizeText() { content = I2FieldPrefix + "displayName" };
    public virtual LocalizeText Description => new LocalizeText() { content = I2FieldPrefix + "description", process = LocalizeTextProcessType.NumberColor };
    public virtual List<Config_Detail> RefDetails => refDetails;

    /// <summary>
    /// Each override falls back to the localized text when null, so passing an empty string blanks
    /// the field rather than falling back.
    /// </summary>
    public Detail GetMainDetail(string _overrideDisplayName = null, string _overrideDescription = null)
    {
        return new Detail() { title = _overrideDisplayName ?? DisplayName.Text, description = _overrideDescription ?? Description.Text };
    }

    public virtual List<Detail> GetSecDetails(List<Config_Detail> _details = null)
    {
        if (_details == null) _details = new List<Config_Detail>();
        GetRefDetails(this, ref _details);
        return _details.Select((a) => { return new Detail() { title = a.DisplayName.Text, description = a.Description.Text }; }).ToList();
    }

    /// <summary>
    /// Walks the reference graph depth first. The list doubles as the visited set, so cycles and
    /// shared references end the walk and each detail appears once. The origin itself is never
    /// added, and a reference back to it is skipped.
    /// </summary>
    public void GetRefDetails(Config_Detail _origin, ref List<Config_Detail> _details)
    {
        if (!_details.Contains(this))
        {
            // Every call passes the first call's origin on, so only the origin is left out and
            // nested details are still added.
            if (_origin != this) _details.Add(this);
            foreach (var t in RefDetails)
            {
                if (t == null || t == _origin) continue;
                t.GetRefDetails(_origin, ref _details);
            }
        }
    }

    public override string ToString()
    {
        // An asset with no display name shows its description instead.
        if (string.IsNullOrEmpty(DisplayName.Text)) return Description.Text;
        return DisplayName.Text;
    }
    #region I2

    protected virtual string I2GroupName => "Detail";

    /// <summary>
    /// Keys are "Group/assetName_field", so renaming an asset changes every key it produces.
    /// </summary>
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    public virtual List<I2Data> I2Datas
    {
        get
        {
            // A subclass returning a null group opts out of localization entirely.
            if (I2GroupName == null) return null;
            List<I2Data> i2Datas = new();
            i2Datas.Add(new I2Data(I2FieldPrefix + "displayName", displayName));
            i2Datas.Add(new I2Data(I2FieldPrefix + "description", description));
            return i2Datas;
        }
    }

    #endregion I2
}
