// The Windows parts: the native message box before unsaved changes are dropped, and a .cad file dropped on
// the window. (The question before a template is deleted: InterfaceTests.TemplateIsSavedListedPlacedPreviewedAndDeletedAfterConfirmation.)
using System;
using System.IO;
using System.Linq;
using Xunit;

public class WindowsTests
{
    static string Parts(Harness h) => string.Join(",", h.Creator.Blocks.Values.OrderBy(b => b.InstanceID).Select(b => b.Ref.ID));

    // a.cad holds one 2x4 brick; a 2x2 brick is added after it was saved
    static Harness Unsaved()
    {
        var h = new Harness();
        Assert.True(h.Run("ui 3001", "click 1080 515", "answer a.cad", "ui SaveButton", "ui 3003", "click 1080 300"));
        Assert.True(h.Creator.Document.HaveUnsaveChange);
        return h;
    }

    [Fact]
    public void NewDropsUnsavedChangesOnlyAfterOk()
    {
        using var h = Unsaved();
        h.Run("msgbox ok", "ui NewButton");
        Assert.Equal("", Parts(h));
        Assert.Equal("", Global.SaveFilePath);
    }

    [Fact]
    public void OpenKeepsTheModelOnCancelAndOpensTheFileAfterOk()
    {
        using var h = Unsaved();
        h.Run("msgbox cancel", "answer a.cad", "ui OpenButton");
        Assert.Equal("3001,3003", Parts(h)); // no file dialog took the answer
        h.Run("msgbox ok", "ui OpenButton");
        Assert.Equal("3001", Parts(h));
        Assert.False(h.Creator.Document.HaveUnsaveChange);
    }

    [Fact]
    public void CadFileDroppedOnTheWindowIsOpened()
    {
        using var h = Unsaved();
        Assert.True(h.Run("drop a.cad"));
        Assert.Equal("3001", Parts(h));
        Assert.Equal(Path.Combine(h.DataDir, "a.cad"), Global.SaveFilePath);
    }

    [Fact]
    public void OnceTheWindowHandlerIsGoneADropOpensNothing()
    {
        using var h = Unsaved();
        UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<WindowMessage>());
        h.Run("frames 1", "drop a.cad");
        Assert.Equal("3001,3003", Parts(h));
    }
}
