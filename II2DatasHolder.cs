using System.Collections.Generic;

/// <summary>
/// A config whose texts are localization terms: I2Datas holds the terms, filed under the group
/// I2GroupName.
/// </summary>
public interface II2DatasHolder
{
    string I2GroupName { get; }
    List<I2Data> I2Datas { get; }
}
