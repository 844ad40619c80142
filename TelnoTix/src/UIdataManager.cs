/*
 * Publishes the enabled component through a static Instance, which goes back to null after
 * OnDisable. It fills a block table and a color table from assigned CSV assets, and GetBlockRow
 * looks up blocks by ID after InitData has loaded them.
 */
using UnityEngine;

public class UIdataManager : MonoBehaviour
{
    public TextAsset BlockCsv;
    public TextAsset ColorCsv;
    public BlocksTable BlocksTable = new BlocksTable();
    public ColorTable ColorTable=new ColorTable();

    private static UIdataManager _instance;
    public static UIdataManager Instance
    {
        get
        {
            return _instance;
        }
    }
    private void OnEnable()
    {
        _instance = this;
    }

    private void OnDisable()
    {
        _instance = null;
    }

    public void InitData()
    {
        BlocksTable.Load(BlockCsv);
        ColorTable.Load(ColorCsv);
    }
    public BlocksTable.Row GetBlockRow(string id)
    {
        return BlocksTable.Find_ID(id);
    }
    public void InitDataCopy()
    {
        BlocksTable.Load(BlockCsv);
        ColorTable.Load(ColorCsv);

    }
}
