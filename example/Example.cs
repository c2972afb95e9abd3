// Does the Unity scene's part: makes the scene's GameObjects, sets what the Inspector would and
// runs the frame loop. Started as:
// Example <web script URL> <spreadsheet id> <sheet> <password> <screen width> <screen height>
using System;
using AlleTro;
using UnityEngine;

public static class Example
{
    public static void Main(string[] args)
    {
        new GameObject("GUIResolution").AddComponent<GUIResolution>();

        GoogleSpreadsheet sheets = new GameObject("Sheets").AddComponent<GoogleSpreadsheet>();
        sheets.webServiceUrl = args[0];
        sheets.spreadsheetId = args[1];
        sheets.worksheetName = args[2];
        sheets.password = args[3];
        new GameObject("GoogleSpreadsheetTest").AddComponent<GoogleSpreadsheetTest>().gss1 = sheets;

        GameObject background = new GameObject("Background");
        UITexture uiTexture = background.AddComponent<UITexture>();
        GUITextureResolution resolution = background.AddComponent<GUITextureResolution>();
        resolution.ipad = new Texture2D(1, 1) { name = "ipad" };
        resolution.iphone = new Texture2D(1, 1) { name = "iphone" };
        Screen.SetResolution(int.Parse(args[4]), int.Parse(args[5]), true);

        FrameLoop.Run();
        Console.WriteLine("Background shows: " + uiTexture.mainTexture.name);
    }
}
