/*
 * Declares one method that loads a Unity object of a requested type from a bundle path.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace I2.Loc
{
	public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle(string path, Type assetType);
	}
}
