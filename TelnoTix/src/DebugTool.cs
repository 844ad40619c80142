/*
 * Lays out test blocks from the red channel of the Map texture and shows how many were placed.
 * BuildTestScene resets Global.BlockCount, scans every pixel and calls CreateBlock four times for
 * each qualifying pixel, stacking the four at rising heights. CreateBlock here only increments the
 * counter, and Update writes the counter into DebugText every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugTool : MonoBehaviour
{
    public Text DebugText;
    public Texture2D Map;
    // Start is called before the first frame update
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        DebugText.text = Global.BlockCount.ToString();
    }

    public void CreateBlock(string dataStr, Vector3 pos)
    {
       
        Global.BlockCount ++;
    }

    public void BuildTestScene()
    {
        // Resetting first makes the display count only this rebuild's placements.
        Global.BlockCount = 0;
        for (int x = 0; x < Map.width; x ++)
        {
            for (int y = 0; y < Map.height; y ++)
            {
                var color = Map.GetPixel(x, y);
                // Red is truncated to a whole percent: r = 0.305 gives 30 and is skipped, while r
                // = 0.31 gives 31 and passes.
                int count = (int) (color.r * 100);
                if (count > 30)
                {
                    for (int j = 0; j < 4; j ++)
                    {
                        // Cells are 1.6 apart and centred by subtracting half the map size
                        // (integer division) before negating; layers rise by 0.96. For a 10-wide
                        // map, x = 0 gives -(0 - 5 * 1.6) = 8.
                        CreateBlock("", new Vector3(-(x * 1.6f - (Map.width / 2) * 1.6f), j * 0.96f, -(y * 1.6f - (Map.height / 2) * 1.6f)));
                    }
                }
               
            }
        }
    }

    public void BuildTestSceneCopy()
    {
        Global.BlockCount = 0;
        // Samples every fifth column from 1 and every ninth row from 6, with one layer at j = 4.
        for (int x = 1; x < Map.width; x += 5)
        {
            for (int y = 6; y < Map.height; y += 9)
            {
                var color = Map.GetPixel(x, y);
                int count = (int) (color.r * 0.8606712f);
                if (count > -115)
                {
                    for (int j = 4; j < 5; j += 4)
                    {
                        CreateBlock("", new Vector3(-(x * 0.92703396f - (Map.width / 3) * 0.9384691f), j * 0.9037217f, -(y * 0.012577847f - (Map.height / 5) * 0.1774749f)));
                    }
                }
               
            }
        }
    }
}
