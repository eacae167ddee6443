/// <summary>
/// A cutscene shown before a level: its narration code prefix (e.g. "CS1") and the song played with it.
/// </summary>
public class CutScene
{
    public int Level;
    public string Code;
    public float SongStartPosition;
    public float SongPitch;
    public string SongName;

    public CutScene(int level, string code, float songStartPosition, float songPitch, string songName)
    {
        Level = level;
        Code = code;
        SongStartPosition = songStartPosition;
        SongPitch = songPitch;
        SongName = songName;
    }
}
