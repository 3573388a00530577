/*
 * An empty component whose ExecuteAlways attribute lets it run in edit mode too.
 */
using UnityEngine;

[ExecuteAlways]
public class AssetTool : MonoBehaviour
{}
