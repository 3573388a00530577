/*
 * Stores, loads and deletes mod artifacts as files in a Mods/Artifacts folder beside the game's
 * data folder, and loads image files as sprites. A lazily created singleton that persists across
 * scenes exposes these methods, and the folder paths are recomputed on every access. SaveArtifact
 * writes ProtoBufTool-serialized ArtifactModItem.Data, LoadAllArtifacts reads every such file back
 * into ArtifactModItem objects, and DeleteArtifact removes one by name. The save and delete
 * methods turn a given name into a file name the same way, with a .json extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Application = UnityEngine.Application;

public class ModManager : MonoBehaviour
{
    // 单例实例
    private static ModManager m_instance;
    public static ModManager Instance
    {
        get
        {
            // AddComponent runs Awake at once, which assigns m_instance, so the getter returns the
            // new component; the object is kept across scene loads.
            if (m_instance == null)
            {
                GameObject go = new GameObject("ModManager");
                DontDestroyOnLoad(go);
                go.AddComponent<ModManager>();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Parent of the data folder: a build's Game/Game_Data gives Game, and in the editor, where
    /// dataPath is Assets, it gives the project folder.
    /// </summary>
    public static string GameRootPath => Directory.GetParent(Application.dataPath).FullName;
    public static string ModsPath => Path.Combine(GameRootPath, "Mods");
    public static string ArtifactsPath => Path.Combine(ModsPath, "Artifacts");

    #region Unity 生命周期

    private void Awake()
    {
        // 单例模式确保唯一实例
        if (m_instance != null && m_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        m_instance = this;
    }

    #endregion

    #region 核心方法

    private void InitModFolder()
    {
        if (!Directory.Exists(ModsPath))
        {
            try
            {
                Directory.CreateDirectory(ModsPath);
                Debug.Log($"[ModManager] Mods folder created: {ModsPath}");
            }
            catch (Exception e)
            {
                Debug.LogError($"[ModManager] Failed to create Mods folder: {e}");
            }
        }
    }

    public Sprite LoadSprite(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return null;
        
        var fileData = File.ReadAllBytes(path);
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the image, so the
        // Rect below covers the whole picture.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        texture.LoadImage(fileData);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public void SaveArtifact(string fileName, ArtifactModItem.Data data)
    {
        InitModFolder();
        if (!Directory.Exists(ArtifactsPath))
        {
            Directory.CreateDirectory(ArtifactsPath);
        }
        
        string fullPath = Path.Combine(ArtifactsPath, fileName);
        // Any extension on fileName is replaced: sword.txt and sword both become sword.json, which
        // matches the *.json filter in LoadAllArtifacts.
        fullPath = Path.ChangeExtension(fullPath, ".json");
        File.WriteAllBytes(fullPath, ProtoBufTool.Serialize(data));
    
        Debug.Log("JSON saved to: " + fullPath);
    }

    public void DeleteArtifact(string fileName)
    {
        InitModFolder();
        if (!Directory.Exists(ArtifactsPath))
        {
            return;
        }
        
        string fullPath = Path.Combine(ArtifactsPath, fileName);
        fullPath = Path.ChangeExtension(fullPath, ".json");
        
        if (!File.Exists(fullPath))
        {
            Debug.LogWarning($"Artifact file not found: {fullPath}");
            return;
        }

        File.Delete(fullPath);
        Debug.Log($"Artifact deleted: {fullPath}");
    }

    public List<ArtifactModItem> LoadAllArtifacts()
    {
        List<ArtifactModItem> list = new List<ArtifactModItem>();

        if (!Directory.Exists(ArtifactsPath))
            return list;

        foreach (var file in Directory.GetFiles(ArtifactsPath, "*.json"))
        {
            try
            {
                var bytes = File.ReadAllBytes(file);
                ArtifactModItem item = new ArtifactModItem();
                item.Deserialize(ProtoBufTool.Deserialize<ArtifactModItem.Data>(bytes));
                list.Add(item);
            }
            catch (Exception e)
            {
                // A file that fails to read or deserialize is logged and skipped, and the
                // remaining files still load.
                Debug.LogError($"Load Artifact failed: {file}\n{e}");
            }
        }

        return list;
    }

    #endregion
}
