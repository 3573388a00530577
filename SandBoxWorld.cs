/*
 * Names one sandbox save by guid and display name. It derives the save folder from the guid, which
 * is used to load the save's thumbnail data or to delete the folder.
 */
using System;

[Serializable]
public class SandBoxWorld
{
    public string guid;
    public string displayName;

    public string SavePath => Game.I.GetSavePath("Level_SandBox_" + guid); 

    public Level.ThumbData LoadThumbData()
    {
        return Level.LoadThumbSaveData(SavePath);
    }

    public void Delete()
    {
        FileIO.DeleteDirectory(SavePath);
    }
}
