// Stands in for the web script that GoogleSpreadsheet reads, a server that can't be had here.
// Started as: WebScript <prefix> <sheets folder> <password>. It serves <sheets folder>/<ssid>/<sheet>.csv,
// whose first line names the columns, as a JSON array of rows; anything else gets {"error": "..."}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace WebScript
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Serving " + args[1] + " on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request.QueryString, args[1], args[2]));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Answer(NameValueCollection query, string sheetsFolder, string password)
        {
            if (query["action"] != "GetData")
            {
                return Error("Unknown action");
            }
            if (query["pass"] != password)
            {
                return Error("Wrong password");
            }
            string path = Path.Combine(sheetsFolder, query["ssid"] ?? "", (query["sheet"] ?? "") + ".csv");
            if (!File.Exists(path))
            {
                return Error("Unknown spreadsheet or sheet");
            }
            string[] lines = File.ReadAllLines(path);
            string[] columns = lines[0].Split(',');
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            for (int line = 1; line < lines.Length; line++)
            {
                string[] cells = lines[line].Split(',');
                Dictionary<string, string> row = new Dictionary<string, string>();
                for (int column = 0; column < columns.Length; column++)
                {
                    row[columns[column]] = column < cells.Length ? cells[column] : "";
                }
                rows.Add(row);
            }
            return JsonSerializer.Serialize(rows);
        }

        private static string Error(string message)
        {
            return JsonSerializer.Serialize(new Dictionary<string, string> { { "error", message } });
        }
    }
}
