/*
 * Provides a request type with no data and a HUD view whose OpenWindow_Artifact method shows the
 * artifact popup by activating m_popupArtifact. OnInitInternal does no setup, and none of the
 * other OpenWindow methods have statements.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRequest_ModHud : UIRequest
{
}
public class UI_ModHud : UI_Base<UIRequest_ModHud>
{
    public Transform m_popupArtifact;

    protected override void OnInitInternal()
    {

    }

    public void OpenWindow_Artifact()
    {
        // Only activates the popup; nothing in this class deactivates it again.
        this.m_popupArtifact.gameObject.SetActive(true);
    }
    public void OpenWindow_Buff()
    {
    }
    public void OpenWindow_Feature()
    {
    }
    public void OpenWindow_God()
    {
    }
    public void OpenWindow_ActiveSkill()
    {
    }
    public void OpenWindow_PassiveSkill()
    {
    }
    public void OpenWindow_NaturalDisaster()
    {
    }
    public void OpenWindow_Task()
    {
    }
    public void OpenWindow_PaganAbility()
    {
    }
    public void OpenWindow_PaganEvent()
    {
    }
    public void OpenWindow_SimulateAbility()
    {
    }

}
