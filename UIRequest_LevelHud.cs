/*
 * Declares an empty request type used to open the level HUD view.
 */
using DG.Tweening;
using GameModules.DtAnim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRequest_LevelHud : UIRequest
{
}
