/*
 * On Awake, sets the Localize component's Term from the assigned text config, if any.
 */
using I2.Loc;
using UnityEngine;

public class LocalizeWrapper : MonoBehaviour
{
    public Config_Text config;
    public Localize localize;

    public void Awake()
    {
        if (config != null)
        {
            localize.Term = config.Text.content;
        }
    }
}
