/*
 * Checks the scripts against the stub engine: which background texture GUITextureResolution picks
 * for a screen size, and that GoogleSpreadsheet.GetInstance gives one component per GameObject
 * name.
 */
using AlleTro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GUITests
{
    [Fact]
    public void TextureFitsTheScreen()
    {
        new GameObject("GUIResolution").AddComponent<GUIResolution>();
        GameObject background = new GameObject("Background");
        UITexture uiTexture = background.AddComponent<UITexture>();
        GUITextureResolution resolution = background.AddComponent<GUITextureResolution>();
        resolution.ipad = new Texture2D(1, 1);
        resolution.iphone = new Texture2D(1, 1);

        // 640x960 is iPhone4 turned on its side, so GetDevice matches it; the texture is expected
        // to be iphone here, ipad at 1024x768, iphone at 1136x640, and ipad at 800x600, which
        // matches no device.
        Screen.SetResolution(640, 960, true);
        FrameLoop.Run();
        Assert.Same(resolution.iphone, uiTexture.mainTexture);

        Screen.SetResolution(1024, 768, true);
        resolution.Refresh();
        Assert.Same(resolution.ipad, uiTexture.mainTexture);

        Screen.SetResolution(1136, 640, true);
        resolution.Refresh();
        Assert.Same(resolution.iphone, uiTexture.mainTexture);

        Screen.SetResolution(800, 600, true);
        resolution.Refresh();
        Assert.Same(resolution.ipad, uiTexture.mainTexture);
    }

    [Fact]
    public void GetInstanceSharesOneComponentByName()
    {
        GameObject existing = new GameObject("SharedSheets");
        GoogleSpreadsheet first = GoogleSpreadsheet.GetInstance("SharedSheets");
        Assert.Same(existing, first.gameObject);
        Assert.Same(first, GoogleSpreadsheet.GetInstance("SharedSheets"));
        Assert.NotSame(first, GoogleSpreadsheet.GetInstance("OtherSheets"));
    }
}
