/*
 * Requests data from a component set up in the Inspector, then builds a second component in code
 * with caching off and requests it twice. Each completed request logs pretty-printed JSON, after
 * "Data requested..." has already been logged.
 */
using System;
using AlleTro;
using NiceJson;
using UnityEngine;
using Object = UnityEngine.Object;
public class GoogleSpreadsheetTest : MonoBehaviour
{
    public GoogleSpreadsheet gss1;
	void Start ()
	{
		
		Debug.Log("Requesting data...");
		gss1.GetData(delegate(JsonArray jsonArray)
		{
			Debug.Log("gss1:\n" + jsonArray.ToJsonPrettyPrintString());
		
		});
		Debug.Log("Data requested...");
		
		GoogleSpreadsheet gss2 = GoogleSpreadsheet.GetInstance("GoogleSpreadsheetsTest2");
		gss2.webServiceUrl = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
		gss2.spreadsheetId = "YOUR_SPREADSHEET_ID";
		// Sets worksheetNames[0], which GetData uses as the default sheet.
		gss2.worksheetName = "Leaf1";
		gss2.password = "YOUR_PASSWORD";
		gss2.cache = false;
		//No cache
		gss2.GetData(delegate(JsonArray jsonArray)
		{
			Debug.Log("gss2-nocache:\n" + jsonArray.ToJsonPrettyPrintString());
		});
		gss2.GetData(delegate(JsonArray jsonArray)
		{
			Debug.Log("gss2-nocache:\n" + jsonArray.ToJsonPrettyPrintString());
		});
	
	}
}
