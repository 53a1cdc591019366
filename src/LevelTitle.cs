/*
 * Fills a level title's two text meshes on Start: the level number through a format string and a
 * floor name supplied by SystemGame.
 */
using UnityEngine;

public class LevelTitle : MonoBehaviour
{
    [SerializeField] string[] m_stringPlayerText;
    [SerializeField] string[] m_stringFloorNames;
    [SerializeField] TextMesh m_textLevel;
    [SerializeField] TextMesh m_textFloor;
    [SerializeField] string m_stringLevelNum = "Level {0}";


    public string[] EditorGetStringFloorNames()
    {
        return m_stringFloorNames;
    }

    public void ShufflePrefabStrings()
    {
        m_stringPlayerText.Shuffle();
    }

    void Start()
    {
        // With the default format and level 3 this shows "Level 3".
        m_textLevel.text = string.Format( m_stringLevelNum, SystemGame.GetLevel() );
        m_textFloor.text = Singleton<SystemGame>.Get.GetNewFloorName();
    }

    void Update()
    {
    }
}
