/*
 * Loads a worksheet's rows as a JSON array from a web service and falls back to stored copies when
 * the request fails. GetData starts a coroutine that queries the service. When cache is on, a
 * reply that is an array is written to the temporary cache folder as a binary-serialized JSON
 * string before it goes to the callback. If the request fails and cache is on, GetOfflineData
 * tries that cache file first and then a bundled Resources text asset. Both stored copies are
 * keyed by the component's object name plus the worksheet name, so objects sharing a name share
 * cache files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NiceJson;
using UnityEngine;

namespace AlleTro
{
    public class GoogleSpreadsheet : MonoBehaviour
    {
        public static String RESOURCES_FOLDER = "GoogleSpreadsheet/Resources";    
        public static String RESOURCES_FILE_EXTENSION = ".bytes";
        /// <summary>
        /// Appended to the cache file name; for example, object "Sheets" and worksheet "Leaf1" give
        /// Sheets_Leaf1.dat in the temporary cache path.
        /// </summary>
        public static String CACHE_FILE_EXTENSION = ".dat";
        public string webServiceUrl = String.Empty;
        public string spreadsheetId = String.Empty;
        /// <summary>
        /// The first entry is the default worksheet whenever a method is called with an empty
        /// worksheet name.
        /// </summary>
        public List<string> worksheetNames = new List<string>();

        //security
        public string password = String.Empty;
        /// <summary>
        /// When false, online results are not written to disk, and GetData reports failure without
        /// trying any stored copy.
        /// </summary>
        public bool cache = true;
        /// <summary>
        /// Reads and writes only index 0 of worksheetNames. The getter returns an empty string for
        /// a null or empty list, and the setter creates or grows the list so index 0 exists.
        /// </summary>
        public string worksheetName
        {
            get
            {
                if (worksheetNames != null && worksheetNames.Count > 0)
                {
                    return worksheetNames[0];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (worksheetNames == null)
                {
                    worksheetNames = new List<string>();
                    worksheetNames.Add(value);
                }
                else if (worksheetNames.Count == 0)
                {
                    worksheetNames.Add(value);
                }
                else
                {
                    worksheetNames[0] = value;
                }
            }
        }

        /// <summary>
        /// Reuses a scene object with this name if one exists and adds the component only when it
        /// is missing, so repeated calls with the same name return the same component.
        /// </summary>
        public static GoogleSpreadsheet GetInstance(string instanceName)
        {
            GameObject gObject =  GameObject.Find(instanceName);
            if (gObject == null)
            {
                gObject = new GameObject(instanceName);
            }
            GoogleSpreadsheet googleSpreadsheet = gObject.GetComponent<GoogleSpreadsheet>();
            if (googleSpreadsheet == null)
            {
                googleSpreadsheet = gObject.AddComponent<GoogleSpreadsheet>();
            }
            return googleSpreadsheet;
        }
        

        void Awake()
        {
            // Keeps the object across scene loads, so a coroutine started by GetOnlineData keeps
            // running after a scene change.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Returns at once; the result arrives later from the coroutine. Each call invokes at most
        /// one of callBack or errorCallBack, skipping whichever is null.
        /// </summary>
        public void GetData(CallBack callBack = null, ErrorCallBack errorCallBack = null, string workSheetName = "")
        {
            // The fallback is passed as the error callback, so stored data is read only after the
            // online request fails. It receives the original argument, and GetOfflineData resolves
            // an empty name itself.
            GetOnlineData(callBack, delegate
            {
                if (cache)
                {
                    JsonArray jsonData = GetOfflineData(workSheetName);
                    if (jsonData != null)
                    {
                        if (callBack != null)
                        {
                            callBack(jsonData);
                        }
                    }
                    else
                    {
                        Debug.LogError("There has been an error loading cache and resources data");
                        if (errorCallBack != null)
                        {
                            errorCallBack();
                        }
                    }
                }
                else
                {
                    if (errorCallBack != null)
                    {
                        errorCallBack();
                    }
                }
            },workSheetName);
        }

        /// <summary>
        /// Runs synchronously and prefers the last downloaded copy over the bundled resource.
        /// Returns null when neither exists or both fail to deserialize.
        /// </summary>
        public JsonArray GetOfflineData(string workSheetName = "")
        {
            if (workSheetName == String.Empty && worksheetNames.Count > 0)
            {
                workSheetName = worksheetNames[0];
            }
            JsonArray jsonData = GetTempData(workSheetName);
            if (jsonData == null)
            {
                jsonData = GetResourcesData(workSheetName);
            }
            return jsonData;
        }

        

        public void GetOnlineData(CallBack callBack = null, ErrorCallBack errorCallBack = null,
            string workSheetName = "")
        {
            if (workSheetName == String.Empty && worksheetNames.Count > 0)
            {
                workSheetName = worksheetNames[0];
            }
            // The default worksheet is resolved before the coroutine starts, so the request and
            // the cache file written on success use the same name.
            StartCoroutine(GetOnlineDataCoroutine(workSheetName, callBack, errorCallBack));
        }

        public JsonArray GetTempData(string workSheetName = "")
        {
            if (workSheetName == String.Empty && worksheetNames.Count > 0)
            {
                workSheetName = worksheetNames[0];
            }
            JsonArray jsonData = null;
            // This path must match the one built in SaveTempData and DeleteTempData, or reads and
            // deletes will miss the saved file.
            string cachePath = System.IO.Path.Combine(UnityEngine.Application.temporaryCachePath, name + "_" + workSheetName + CACHE_FILE_EXTENSION);
			
            if (File.Exists(cachePath))
            {
                FileStream fileStream = new FileStream(cachePath, FileMode.Open);
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The binder throws for any type it is asked to resolve. A plain serialized
                    // string is read without consulting it, so only string payloads load, and
                    // anything else ends in the logged SerializationException with a null result.
                    binaryFormatter.Binder = new StringOnlyBinder();
                    jsonData = (JsonArray)JsonNode.ParseJsonString((string) binaryFormatter.Deserialize(fileStream));
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    Debug.LogError("Failed to deserialize. Reason: " + e.Message);
                }
                finally
                {
                    fileStream.Close();
                }
            }
            return jsonData;
        }

        public JsonArray GetResourcesData(string worksheetName = "")
        {
            if (worksheetName == String.Empty && worksheetNames.Count > 0)
            {
                worksheetName = worksheetNames[0];
            }
            JsonArray jsonData = null;
            // Resources.Load takes the name without extension; for example, "Sheets_Leaf1" finds
            // Sheets_Leaf1.bytes under a Resources folder.
            TextAsset txtAsset =  Resources.Load(name+"_"+worksheetName) as TextAsset;
            if (txtAsset != null)
            {
                // The asset must hold the same binary-serialized string format that SaveTempData
                // writes, for example a cache file copied into Resources.
                Stream stream = new MemoryStream(txtAsset.bytes);
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new StringOnlyBinder();
                    jsonData = (JsonArray)JsonNode.ParseJsonString((string) binaryFormatter.Deserialize(stream));
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    Debug.LogError("Failed to deserialize. Reason: " + e.Message);
                }
                finally
                {
                    stream.Close();
                }
            }
            return jsonData;
        }
        

        
        public delegate void ErrorCallBack();
        public delegate void CallBack(JsonArray data);
        
        /// <summary>
        /// Runs as a coroutine, yielding one frame at a time until the request finishes, then
        /// reports through exactly one of the two callbacks, skipping a null one.
        /// </summary>
        private IEnumerator GetOnlineDataCoroutine(string worksheetName, CallBack callBack = null, ErrorCallBack errorCallBack = null)
        {

            // Sheet and password are percent-encoded; sheet "My Sheet" is sent as sheet=My%20Sheet.
            string connectionString = webServiceUrl + "?" + "ssid=" + spreadsheetId + "&sheet=" + Uri.EscapeDataString(worksheetName) + "&pass=" + Uri.EscapeDataString(password) +
                                      "&action=GetData";

            WWW www = new WWW(connectionString);
            while (!www.isDone)
            {
                yield return null;
            }
            // On a network error the cached copy is left untouched and only errorCallBack runs.
            if (!www.isDone || !String.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Connection error " + gameObject + www.error);
                if (errorCallBack != null)
                {
                    errorCallBack();
                }
                yield break;
            }
            if (www.text.Length > 0)
            {
                JsonNode arrayNode = JsonNode.ParseJsonString(www.text);
                // Accepts only a node whose runtime type is exactly JsonArray; a JSON object or a
                // value that does not parse is sent to errorCallBack.
                if (arrayNode != null && typeof (JsonArray) == arrayNode.GetType())
                {
                    JsonArray jsonData = (JsonArray) arrayNode;
                    // Saves before invoking the callback, so the cache already holds this reply
                    // when the caller sees it.
                    SaveData(worksheetName, jsonData);
                    if (callBack != null)
                    {
                        callBack(jsonData);
                    }
                }
                else
                {
                    Debug.LogError("The json format is not a Json Array : " + www.text);
                    if (errorCallBack != null)
                    {
                        errorCallBack();
                    }
                }
            }
            else
            {
                Debug.LogError("The response is empty");
                if (errorCallBack != null)
                {
                    errorCallBack();
                }
            }
        }

        void SaveData(string worksheetName, JsonArray data)
        {
            // Writes nothing when cache is off, so the next offline read returns whatever was
            // saved earlier or the bundled resource.
            if (cache)
            {
                SaveTempData(worksheetName, data);
            }
        }

        /// <summary>
        /// Removes only the temporary cache copy. The Resources asset stays, so a later
        /// GetOfflineData can still return bundled data.
        /// </summary>
        public void DeleteData(string worksheetName = "")
        {
            if (worksheetName == String.Empty && worksheetNames.Count > 0)
            {
                worksheetName = worksheetNames[0];
            }
            DeleteTempData(worksheetName);
        }

        void SaveTempData(string worksheetName, JsonArray data)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // FileMode.Create replaces any earlier cache for this worksheet. Only the JSON text is
            // serialized, matching the string that GetTempData reads back.
            FileStream fileStream = new FileStream(System.IO.Path.Combine(UnityEngine.Application.temporaryCachePath,name + "_" + worksheetName + CACHE_FILE_EXTENSION) , FileMode.Create);
            try
            {
                binaryFormatter.Serialize(fileStream, data.ToJsonString());
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                Debug.LogError("Failed to serialize. Reason: " + e.Message);
            }
            finally
            {
                fileStream.Close();
            }
        }

        void DeleteTempData(string worksheetName)
        {
            string cachePath = System.IO.Path.Combine(UnityEngine.Application.temporaryCachePath, name + "_" + worksheetName + CACHE_FILE_EXTENSION);

            if (File.Exists(cachePath))
            {
                try
                {
                    File.Delete(cachePath);
                    // Also deletes a .meta file next to the cache file when one exists.
                    if (File.Exists(cachePath + ".meta"))
                    {
                        File.Delete(cachePath + ".meta");
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError("Failed to delete file " + cachePath + ". Reason: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Used as the Binder for both reads, so deserialization can never build an object graph,
        /// only a string.
        /// </summary>
        private sealed class StringOnlyBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in data: " + typeName);
            }
        }
        
    }
}
