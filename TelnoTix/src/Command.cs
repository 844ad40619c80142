/*
 * Static command layer between the UI and the Creator editor object, turning buttons, shortcuts
 * and dialogs into editor actions. Most commands first cancel an in-progress MoveState and then
 * switch Creator to another tool state, so a half-finished move never carries over into the next
 * tool. File commands wrap the SFB native dialogs and share Global.OpenOrSaveFile, so only one of
 * the guarded dialogs can be open at a time, while Global.SaveFilePath records the file that plain
 * Save writes to. Other helpers build scaled preview copies of blocks under a given view object,
 * snapshot and restore blocks by instance ID, and forward rotation and hinge queries to
 * RotateState and HingeTool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json;
using UnityEngine.EventSystems;
/// <summary>
/// 上位命令列
/// </summary>
public class Command {
    /// <summary>
    /// Callback that receives the path chosen in CmdGetFilePath; it must be assigned before that
    /// command runs, because the dialog callback invokes it directly.
    /// </summary>
    public static FilePath GetFilePath = null;
    /// <summary>
    /// Searches the scene for the object named Bind_Creator on every access, so each use of Creator
    /// in this class performs its own GameObject.Find.
    /// </summary>
    public static Creator Creator {
        get {
            return GameObject.Find("Bind_Creator").GetComponent<Creator>();
        }
    }
    /// <summary>
    /// Asks for OK/Cancel confirmation only when the document has unsaved changes and aborts on
    /// Cancel. It then cancels any move, clears the scene and forgets the save path, so the next
    /// CmdSaveFile opens the Save dialog. Contest mode is left as it is.
    /// </summary>
    public static void CmdFileNew() {
        if (Creator.Instance.Document.HaveUnsaveChange) {
            var oked = WinAPI.MessageBox("データは保存されませんが、よろしいでしょうか?", "Blockcad", MessageBoxType.MB_OKCANCEL, Application.productName, "Blockcad NullReference Exception");
            if (oked == MessageBoxResult.IDCANCEL) {
                return;
            }
        }
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Clear();
        Global.SaveFilePath = string.Empty;
    }
    /// <summary>
    /// Refused while contest mode is on. On success, the path becomes the target for later plain
    /// saves. On failure, Global.SaveFilePath keeps its old value. onFinish receives the load
    /// result either way.
    /// </summary>
    public static void CmdFileLoad(string path, Action<bool> onFinish = null) {
        if (Global.ContestMode) {
            WinAPI.MessageBox("競技モード中です。新規作成を行い、コンテストモードを終了してください。", "Bolckcad NullReference Exception", MessageBoxType.MB_OK, string.Empty, string.Empty);
            return;
        }
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Load(path, ok => {
            if (ok) {
                Global.SaveFilePath = path;
            }
            if (onFinish != null) {
                onFinish(ok);
            }
        });
    }

    /// <summary>
    /// Same as CmdFileLoad except that it neither checks contest mode nor updates
    /// Global.SaveFilePath, so later plain saves still go to the previous file.
    /// </summary>
    public static void CmdFileLoadNotSave(string path, Action<bool> onFinish) {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Load(path, onFinish);
    }
    /// <summary>
    /// ファイルの保存
    /// </summary>
    /// <param name="path"></param>
    public static void CmdFileSave(string path, bool ifChanged = false) {
        if (ifChanged) {
            if (!Creator.Document.HaveUnsaveChange) { 
                return;
            }
            else if (Creator.IsCurrentState<MoveState>()) {
                return;
            }
        }
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Save(path);
        if (!ifChanged) {
            CmdPlaySound(SoundController.Sound.SaveOver);
            CmdPopTips("保存しました");
        }
    }
    /// <summary>
    /// 絵描き
    /// </summary>
    /// <param name="color"></param>
    public static void CmdPaint(string color) {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<PaintState>();
    }

    /// <summary>
    /// Always stores the color for later painting. When blocks are selected, it also repaints them
    /// at once. The undo action is pushed with the selected blocks before their materials are
    /// changed.
    /// </summary>
    public static void CmdPaintSetColer(string color) {
        Global.CurrentPaintColor = color;
        if (Creator.SelectedBlocks.Count == 0) {
            return;
        }
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<SelectState>();

        Creator.ActionQueue.Push(new PaintBlockAction(Creator.SelectedBlocks.Values, color));
        foreach (var b in Creator.SelectedBlocks.Values) {
            b.SetMaterial(color);
        }
    }
    /// <summary>
    /// 選択
    /// </summary>
    public static void CmdSelect(SelectMode mode = SelectMode.Normal) {
        Debug.Log("select mode" + mode.ToString());
        Creator.GetState<SelectState>().Mode = mode;
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<SelectState>();
    }
    /// <summary>
    /// やり直し
    /// </summary>
    public static void CmdUndo() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
           
        }
        else {
            Creator.ActionQueue.Undo(Creator);
        }
    }
    /// <summary>
    /// 複製
    /// </summary>
    public static void CmdClone() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<CloneState>();
    }
    /// <summary>
    /// 削除
    /// </summary>
    public static void CmdDelete() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<DeleteState>();
    }
    /// <summary>
    /// 隠す
    /// </summary>
    public static void CmdHide() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<HideState>();       
    }

    /// <summary>
    /// 取り消し
    /// </summary>
    public static void CmdRedo() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        else {
            Creator.ActionQueue.Redo(Creator);
        }
    }
    /// <summary>
    /// 回転
    /// </summary>
    /// <param name="keyCode"></param>
    public static void CmdRotateBlock(KeyCode keyCode) {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().ProcessRotate(keyCode);
        }
    }
    /// <summary>
    /// フォーカス
    /// </summary>
    public static void CmdFocusBlock() {
        if (Creator.SelectedBlocks.Count == 1) {
            Camera.main.GetComponent<ModelCamera>().Target.transform.position = Creator.SelectedBlocks.First().Value.transform.position;
        }
    }

    /// <summary>
    /// pickerで選択した色に変更
    /// </summary>
    /// <param name="colorName"></param>
    public static void CmdBlockSelectColor(string colorName) {
        Global.CurrentColor = colorName;
    }
    /// <summary>
    /// カメラをリセット
    /// </summary>
    public static void CmdResetCamera() {
        Creator.ResetCamera();
    }
    /// <summary>
    /// コンテストモード開始
    /// </summary>
    public static void CmdEnterContestMode() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Clear();
        WinAPI.MessageBox("競技モード突入！！", "BlockCad", MessageBoxType.MB_OK, string.Empty, string.Empty);
        Global.ContestMode = true;
    }
    /// <summary>
    /// コンテストモードを抜けるので行うこと
    /// </summary>
    public static void CmdExitContestMode() {
        WinAPI.MessageBox("競技モード終了！！", "BlockCad", MessageBoxType.MB_OK, string.Empty, string.Empty);
        Global.ContestMode = false;
        Debug.Log("post");
    }

    /// <summary>
    /// ファイル開くボタンを押したら
    /// </summary>
    public static void CmdLoadFile() {
        if (Creator.Instance.Document.HaveUnsaveChange) {
            var oked = WinAPI.MessageBox("データは保存されませんが、よろしいでしょうか?", "Blockcad", MessageBoxType.MB_OKCANCEL, Application.productName, "Blockcad NullReference Exception");
            if (oked == MessageBoxResult.IDCANCEL) {
                return;
            }
        }

        LoadFilePopup();
    }

    /// <summary>
    /// ファイル読み込みのポップアップ表示
    /// </summary>
    /// <param name="onFinish"></param>
    public static void LoadFilePopup(Action<bool> onFinish = null) {
        if (Global.OpenOrSaveFile) {
            return;
        }
        Global.OpenOrSaveFile = true;
        FileBrowser.OpenFilePanel("ファイルを開く", null, new string[] { "cad" }, null, (cancel, path) => {
            if (cancel) {
                Debug.Log("[Open File] Canceled");
                if(onFinish != null) {
                    onFinish(false);
                }
            }
            else {
                Debug.Log("[Open File] Selected file: " + path);
                bool loaded = false;
                CmdFileLoad(path, ok => loaded = ok);
                if (onFinish != null) {
                    onFinish(loaded);
                }

                if (loaded && BlockINI.Instance != null) {
                    BlockINI.Instance.OpenRecent(path);
                }
            }
            Global.OpenOrSaveFile = false;
        });
    }
    /// <summary>
    /// ファイル保存のショートカットボタン
    /// </summary>
    public static void CmdSaveFile()
    {
        if (Global.SaveFilePath == null || Global.SaveFilePath == string.Empty) {
            SaveFilePopup();
        } 
        else {
            Debug.Log(Global.SaveFilePath);
            CmdFileSave(Global.SaveFilePath);
        }
    }
    /// <summary>
    /// ファイル保存ボタンを押したら
    /// </summary>
    public static void CmdSaveAsFile() {
        SaveFilePopup();
    }
    /// <summary>
    /// ファイルを保存のポップアップ表示
    /// </summary>
    /// <param name="onFinish"></param>
    public static void SaveFilePopup(Action<bool> onFinish = null) {
        if (Global.OpenOrSaveFile) {
            return;
        }
        Global.OpenOrSaveFile = true;
        FileBrowser.SaveFilePanel("ファイルを保存",
            "保存",
            null,
            Creator.DocumentName,
            new[] { "cad" },
            null, (cancel, path) => {
            if (cancel) {
                Debug.Log("[Save File] Canceled");
                if (onFinish != null) {
                    onFinish(false);
                }
            }
            else {
                Debug.Log("[Save File] You can now save the file to the path: " + path);
                CmdFileSave(path);
                Global.SaveFilePath = path;
                if (BlockINI.Instance != null) {
                    BlockINI.Instance.OpenRecent(path);
                }
                if (onFinish != null) {
                    onFinish(true);
                }
            }
            Global.OpenOrSaveFile = false;
        }
        );
    }
    /// <summary>
    /// Raycasts 100 units from the mouse against layer mask 1 &lt;&lt; 29 only. It returns true
    /// when the hit object is tagged RotateHandle. It also returns true when the hit is something
    /// else but the EventSystem's currently selected object is tagged RotateTag. With no hit it
    /// returns false.
    /// </summary>
    public static bool CmdIsOnHingeController() {
        bool onHinge = false;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);  //摄像机位置发射出一条光线，经过鼠标点击位置
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 100f, 1 << 29)) {  //当光线接触到物体时，返回物体信息
            if (hitInfo.transform.gameObject.tag != "RotateHandle") {
                GameObject obj = EventSystem.current.currentSelectedGameObject;
                if (obj) {                                                                    //判断obj是否存在。
                    if (obj.tag == "RotateTag") {
                        onHinge = true;
                    }
                }
            }
            else {
                onHinge = true;
            }
        }
        return onHinge;
    }
    /// <summary>
    /// ファイルを書き出しのポップアップ表示
    /// </summary>
    public static void CmdViewScreenshotSave()
    {
        if (Global.OpenOrSaveFile) {
            return;
        }
        Global.OpenOrSaveFile = true;
        FileBrowser.SaveFilePanel("ファイルを保存",
            "スクリーンショットを保存",
            System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
            Application.productName,
            new[] { "png" },
            null, (cancel, path) => {
                if (cancel) {
                    Debug.Log("[Save Screenshot] Canceled");
                    var blockView = UnityEngine.Object.FindObjectOfType<BlocksView>();
                    if (blockView) {
                        blockView.ShowUI();
                    }
                }
                else {
                    Debug.Log("[Save Screenshot] You can now save the file to the path: " + path);
                    ScreenCapture.CaptureScreenshot(path);
                    var blockView = UnityEngine.Object.FindObjectOfType<BlocksView>();
                    if (blockView) {
                        blockView.ShowUI();
                    }
                }
                Global.OpenOrSaveFile = false;
            }
        );
    }

    /// <summary>
    /// Cancels any move first, so imported blocks are not mixed into a pending move.
    /// </summary>
    public static void ImportBlocks(string path) {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.Import(path);
    }

    /// <summary>
    /// Unlike the other dialogs, this one neither checks nor sets Global.OpenOrSaveFile, and a
    /// cancel has no effect besides the log.
    /// </summary>
    public static void ImportBlocksPopup() {
        FileBrowser.OpenFilePanel("ブロックをインポート", null, new string[] { "blocks" }, null, (cancel, path) => {
            if (cancel) {
                Debug.Log("[Import Blocks] Canceled");

            }
            else {
                Debug.Log("[Import Blocks] Selected file: " + path);
                ImportBlocks(path);
            }
        });
    }

    /// <summary>
    /// 書き出しダイアログを表示する
    /// </summary>
    public static void CmdExportBOM() {
        if (Global.OpenOrSaveFile) {
            return;
        }
        Global.OpenOrSaveFile = true;
        FileBrowser.SaveFilePanel("ファイルを保存",
            "CSVを保存",
            null,
            Application.productName,
            new[] { "csv" },
            null, (cancel, path) => {
                if (cancel) {
                    Debug.Log("[Save CSV] Canceled");
                }
                else {
                    Debug.Log("[Save CSV] You can now save the file to the path: " + path);
                    BlockUI.Instance.BOM2CSV(path);
                }
                Global.OpenOrSaveFile = false;
            }
        );
    }
    public static void CmdDropSound() {
        SoundController.Instance.PlayDrop();
    }
    public static void CmdMouseClickSound() {
        SoundController.Instance.PlayMouseClick();
    }
    public static void CmdPickUpSound() {
        SoundController.Instance.PlayPickUp();
    }
    public static void CmdPlaySound(SoundController.Sound sound) {
        SoundController.Instance.PlaySound(sound);
    }
    /// <summary>
    /// 隠れたパーツをすべて表示
    /// </summary>
    public static void CmdShowHideBlocks() {
        var action = new ShowBlockAction();
        foreach (var b in Creator.Blocks.Values) {
            if ((!b.Visible)) {
                b.Visible = true;
                action.Blocks.Add(b.InstanceID);
            }
        }
        if (action.Blocks.Count > 0) {
            Creator.ActionQueue.Push(action);
        }
    }
    /// <summary>
    /// 影をつける
    /// </summary>
    /// <param name="q"></param>
    public static void CmdSetQuality(int q) {
        if (q > 0) {
            Camera.main.allowMSAA = true;
        } else {
            Camera.main.allowMSAA = false;
        }
        if (q > 1) {
            Creator.SideLight.enabled = true;
        } else {
            Creator.SideLight.enabled = false;
        }
    }
    /// <summary>
    /// 輪郭線
    /// </summary>
    /// <param name="b"></param>
    public static void CmdSetOutlineVisible(bool b) {
        Global.ShowOutline = b;
        foreach (var block in Creator.Blocks.Values) {
            block.EdgeRender.enabled = block.Visible && b;
        }
    }
    /// <summary>
    /// ブロックの隠すボタンを押したとき
    /// </summary>
    public static void OnHideBlock() {
        BlockUI.Instance.ShowBlockBtnOn();
    }
    /// <summary>
    /// 表示モードに突入したとき
    /// </summary>
    public static void OnEnterShowMode() {
        Debug.Log("[OnEnterShowMode]");
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.GetState<SelectState>().Mode = SelectMode.Normal;
        if (!Creator.IsCurrentState<SelectState>()) {
            Creator.ChangeState<SelectState>();
        }
        Creator.ClearSelect();
        Creator.HideHoverBounding();
    }
    /// <summary>
    /// 色吸い込み
    /// </summary>
    public static void CmdPickColor() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<ColorState>();
    }
    /// <summary>
    /// Inverting works only while SelectState is current. Otherwise the call does nothing.
    /// </summary>
    public static void CmdSelectInvert() {
        if (Creator.IsCurrentState<SelectState>()) {
            Creator.CurrentState<SelectState>().SelectInvert();
        }
    }
    /// <summary>
    /// 選択中のブロックで構成されたテンプレートを作成する
    /// </summary>
    /// <returns></returns>
    public static Template CreateTemplateFromSelection() {
        if (Creator.SelectedBlocks.Count == 0) {
            return null;
        }
        var template = new Template();
        template.Compose(Creator.SelectedBlocks.Values);
        return template;
    }

    /// <summary>
    /// Builds a preview under view. Unity's Destroy is deferred to the end of the frame, so
    /// childCount stays constant while this loop removes the old children. The bounds start with
    /// zero extents, and the first block's AABB replaces them instead of being merged with the
    /// origin.
    /// </summary>
    public static void CreateFromTemplateToView(GameObject view, Template template) {
        for (int i = 0; i < view.transform.childCount; ++i) {
            UnityEngine.Object.Destroy(view.transform.GetChild(i).gameObject);
        }
        var blks = new List<BlockInstance>();
        Bounds b = new Bounds();
        foreach (var blk in template.Blocks) {
            var blkInstance = BlockInstanceManager.Create(blk.BlockId, blk.MaterialId);
            blkInstance.transform.position = blk.Position;
            blkInstance.transform.rotation = blk.Rotation;
            blkInstance.ShowMode = true;
            blkInstance.Load();
            //paintのBOXColliderは含まない
            blkInstance.transform.Find("Base").gameObject.layer = 31;
            if (b.extents.magnitude == 0) {
                b = blkInstance.AABB;
            } else {
                b.Encapsulate(blkInstance.AABB);
            }
            blks.Add(blkInstance);
        }
        // The blocks keep their world positions when they are parented to Storage, which sits at
        // the bounds center. Moving Storage to view's local origin therefore centers the model.
        // Scaling by 1/|extents| makes the half-diagonal one unit: extents (3, 4, 0) give m = 5
        // and a scale of 0.2.
        var tobj = new GameObject();
        tobj.name = "Storage";
        tobj.transform.position = b.center;
        foreach (var blk in blks) {
            blk.transform.parent = tobj.transform;
        }
        Debug.Log(b.extents);
        tobj.transform.parent = view.transform;
        tobj.transform.localPosition = new Vector3();
        float m = b.extents.magnitude;
        tobj.transform.localScale = new Vector3(1f / m, 1f / m, 1f / m);      
    }
    /// <summary>
    /// テンプレートからの新規ブロック生成
    /// </summary>
    public static void CreateFromTemplateToScene(Template template) {
        if (Creator.IsCurrentState<MoveState>()) {
            return;
        }
        if (template.Blocks.Count > 0) {
            Creator.CreateTemplate(template, false);
        }
    }
    /// <summary>
    /// Any existing hinge controller is destroyed before the new one is created. Nothing happens
    /// when HingeTool has no instance.
    /// </summary>
    public static void ShowRotationHandle(Vector3 pos, Vector3 bounding, float radius) {
        if (HingeTool.Instance) {
            HingeTool.Instance.DestoryHingeController();
            HingeTool.Instance.CreateHingeController(pos, bounding, radius);
        }
    }
    public static void ShowRotationHandle(Vector3 pos, Vector3 bounding, float radius, Vector3 pos2, float radius2, Vector3 pos3, float radius3) {
        if (HingeTool.Instance) {
            HingeTool.Instance.DestoryHingeController();
            HingeTool.Instance.CreateHingeController(pos, bounding, radius, pos2, radius2, pos3, radius3);
        }
    }
    /// <summary>
    /// Outside RotateState, the angle is returned unchanged. The default axisID of -1 is passed on
    /// to RotateState as it is.
    /// </summary>
    public static float OnSetRotation(float angle, int axisID=-1) {
        if (Creator.IsCurrentState<RotateState>()) {
            return Creator.CurrentState<RotateState>().OnRotate(angle,  axisID);
        }
        else {
            return angle;
        }
    }
    /// <summary>
    /// Returns the zero vector when RotateState is not current.
    /// </summary>
    public static Vector3 CmdGetRotateAxis(int axisID) {
        if (Creator.IsCurrentState<RotateState>()) {
            return Creator.CurrentState<RotateState>().GetBaseAxis(axisID);
        }
        return new Vector3();
    }

    public static void CmdRotate() {
        if (Creator.IsCurrentState<MoveState>()) {
            Creator.CurrentState<MoveState>().Cancel();
        }
        Creator.ChangeState<RotateState>();
    }
    public static void CmdPopTips(string tips) {
        BlockUI.Instance.ShowPopTips(tips);
        CmdPlaySound(SoundController.Sound.PopUp);
    }
    public static void OnAfterRotate() {
        Debug.Log("OnAfterRotate|||||||||||");
        if (Creator.IsCurrentState<RotateState>()) {
            Creator.CurrentState<RotateState>().OnAfterRotate();
        }
    }


    public delegate void FilePath(string path);
    /// <summary>
    /// Opens the file as a zip using the password in Global.PW and copies the Thumbnail.png entry
    /// into memory. Returns null when that entry is missing or when opening or extracting throws.
    /// </summary>
    public static byte[] CmdLoadThumbnailFromFile(string path) {
        try {
            using (ZipFile package = new ZipFile(path)) {
                package.Password = Global.PW;
                MemoryStream intSt = new MemoryStream();
                if (!package.ContainsEntry("Thumbnail.png")) {
                    return null;
                }
                package["Thumbnail.png"].Extract(intSt);
                intSt.Position = 0;
                return intSt.ToArray();
            }
        } catch (Exception) {
            return null;
        }
    }
    /// <summary>
    /// 現在選択しているブロックのバウンディングボックスを返す
    /// </summary>
    /// <returns></returns>
    public static Bounds CmdGetSelectionBoundBox() {
        if (Creator.Instance.SelectedBlocks.Count == 0) {
            return new Bounds();
        }
        var bounds = new Bounds(Creator.Instance.SelectedBlocks.Values.First().transform.position, new Vector3(0, 0, 0));
        foreach (var blk in Creator.Instance.SelectedBlocks.Values) {
            bounds.Encapsulate(blk.AABB);
        }
        Creator.ClearSelect();
        return bounds;
    }
    public static SelectMode CmdGetCurrentMode() {
        return Creator.Instance.GetState<SelectState>().Mode;
    }
    /// <summary>
    /// 指定されたインスタンスIDのブロックを表示して、そのほかは非表示に
    /// </summary>
    /// <param name="list"></param>
    public static void CmdShowBlockSet(List<int> list) {
        Creator.ClearSelect();
        foreach (var blk in Creator.Blocks.Values) {
            blk.Visible = false;
        }
        foreach (var i in list) {
            Creator.Blocks[i].Visible = true;
        }
    }
    /// <summary>
    /// Replaces the selection with the listed instance IDs, passing false to Creator.Select for
    /// each one.
    /// </summary>
    public static void CmdSetSelection(List<int> list) {
        Creator.ClearSelect();
        foreach (var i in list) {
            Creator.Select(Creator.Blocks[i], false);
        }
    }
    public static List<int> CmdGetSelection() {
        return Creator.SelectedBlocks.Keys.ToList();
    }
    /// <summary>
    /// Copies the listed blocks into view, using each original's block ID, material and world pose,
    /// and skips entries that are null. An empty or null list only clears the view and returns 0.
    /// </summary>
    public static int CmdCreateBlockSetPreview(GameObject view, List<int> instanceList, int size=0) {
        for(int i = 0; i < view.transform.childCount; ++i) {
            UnityEngine.Object.Destroy(view.transform.GetChild(i).gameObject);
        }
        if(instanceList == null || instanceList.Count == 0) {
            return 0;
        }

        var blks = new List<BlockInstance>();
        Bounds b = new Bounds();
        foreach (var i in instanceList) {
            var blkInstance = Creator.Instance.Blocks[i];
            if(blkInstance == null) {
                continue;
            }
            
            var newInstance = BlockInstanceManager.Create(blkInstance.Ref.ID, blkInstance.MaterialId);
            newInstance.transform.position = blkInstance.transform.position;
            newInstance.transform.rotation = blkInstance.transform.rotation;

            newInstance.ShowMode = true;
            newInstance.Load();
            //paintのBOXColliderは含まない
            newInstance.transform.Find("Base").gameObject.layer = 31;
            newInstance.transform.Find("EdgeModel").gameObject.layer = 31;
            
            if (b.extents.magnitude == 0) {
                b = newInstance.AABB;
            }
            else {
                b.Encapsulate(newInstance.AABB);
            }
            blks.Add(newInstance);
        }
        var tobj = new GameObject();
        tobj.name = "Storage";
        tobj.transform.position = b.center;
        foreach (var blk in blks) {
            blk.transform.parent = tobj.transform;
        }
        tobj.transform.parent = view.transform;
        tobj.transform.localPosition = new Vector3();
        float m = b.extents.magnitude;
        
        // With size 0, the model is normalized to unit half-diagonal and 0 is returned. Otherwise
        // the scale stays 1 and m * size is rounded up, then raised to the next multiple of 8
        // strictly above it. For example, m = 2.5 and size = 10 give ceil(25) = 25, then (25 / 8 +
        // 1) * 8 = 32, and an exact 24 becomes 32 as well.
        if (size == 0) {
            tobj.transform.localScale = new Vector3(1f / m, 1f / m, 1f / m);
            return size;
        }
        else {
            tobj.transform.localScale = new Vector3(1f, 1f, 1f);
            int ret = (int)Mathf.Ceil(m * size);
            ret = (ret/8+1)*8;
            return ret;
        }
    }
    /// <summary>
    /// Single-block version of CmdCreateBlockSetPreview. The block is placed at the origin with a
    /// yaw parsed from the Angle text of its UI data row, and it uses the same size rule and return
    /// value.
    /// </summary>
    public static int CmdCreateBlockPreview(GameObject view, string blockID, string materialID, int size=0) {
        for (int i = 0; i < view.transform.childCount; ++i) {
            UnityEngine.Object.Destroy(view.transform.GetChild(i).gameObject);
        }
        var blks = new List<BlockInstance>();
        Bounds b = new Bounds();
        var newInstance = BlockInstanceManager.Create(blockID, materialID);
        newInstance.transform.position = new Vector3(0,0,0);
        var blocksRow = UIdataManager.Instance.GetBlockRow(blockID);
        newInstance.transform.localEulerAngles = new Vector3(0, float.Parse(blocksRow.Angle), 0);
        newInstance.ShowMode = true;
        newInstance.Load();
        newInstance.transform.Find("Base").gameObject.layer = 31;
        newInstance.transform.Find("EdgeModel").gameObject.layer = 31;
        if (b.extents.magnitude == 0) {
            b = newInstance.AABB;
        } else {
            b.Encapsulate(newInstance.AABB);
        }
        blks.Add(newInstance);
        var tobj = new GameObject();
        tobj.name = "Storage";
        tobj.transform.position = b.center;
        newInstance.transform.parent = tobj.transform;
        tobj.transform.parent = view.transform;
        tobj.transform.localPosition = new Vector3();
        float m = b.extents.magnitude;
        if (size == 0) {
            tobj.transform.localScale = new Vector3(1f / m, 1f / m, 1f / m);
            return size;
        } else {
            tobj.transform.localScale = new Vector3(1f, 1f, 1f);
            int ret = (int)Mathf.Ceil(m * size);
            ret = (ret / 8 + 1) * 8;
            return ret;
        }
    }
    /// <summary>
    /// Snapshots every block as a BlockNode. CmdLoadBlocks can later rebuild the scene from that
    /// list.
    /// </summary>
    public static List<BlockNode> CmdSaveBlocks() {
        var ret = new List<BlockNode>();
        foreach(var blk in Creator.Blocks.Values) {
            ret.Add(blk.Save());
        }
        return ret;
    }
    /// <summary>
    /// Clears the selection and the scene, then recreates each node with its saved InstanceId, so
    /// ID lists taken before the snapshot still refer to the rebuilt blocks.
    /// </summary>
    public static void CmdLoadBlocks(List<BlockNode> nodes) {
        Creator.Instance.ClearSelect();
        Creator.Instance.Clear(); 
        foreach (var b in nodes) {
            Creator.Instance.CreateBlockByNode(b, b.InstanceId);
        }
    }
    /// <summary>
    /// Neither checks nor sets Global.OpenOrSaveFile. The chosen path is handed to the GetFilePath
    /// delegate, and a cancel only logs.
    /// </summary>
    public static void CmdGetFilePath(string title, string name, string extension) {
        FileBrowser.SaveFilePanel(title, name, null, Application.productName, new[] { extension }, null, (cancel, path) => {
            if (cancel) {
                Debug.Log("[Open File] Canceled");
            } else {
                Debug.Log("[Open File] Selected file: " + path);
                GetFilePath(path);
            }
        });
    }
}
