/// <summary>
/// Serializable bundle of saved game values, exposed through the static instance GameData created
/// when the class loads.
/// </summary>
[System.Serializable]
public class SaveScript
{
    public static SaveScript GameData = new SaveScript();

    public int[] IndexData;
    public int ScoreData, StepData, BoughtData, SpeakerData, PenguinData;
    public float OffsetData, OffsetDataB;
    public string LangData, TimeData;

    public SaveScript()
    {

    }
}
