/*
 * Downloads a calibration file for each connected USB device matching one vendor and product ID
 * pair into a folder under common application data. Main sets TLS options, creates the folder, and
 * gets serials from GetSerialsTrazantosConected. For each serial it downloads a temp file and then
 * swaps it into place. A failure for one serial is printed and the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Management;


namespace Get_Trazanto_Calib
{
    class Program
    {
        /// <summary>
        /// File names are appended directly, so the URL needs a trailing slash.
        /// </summary>
        static string incubatorsPath = Environment.GetEnvironmentVariable("TRAZANTO_CALIB_URL") ?? @"https://www.devicemaker.example/Bionova/trazanto/";
        static string bionovaPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\bionova\";

      static void  Main(string[] args)
        {
            ServicePointManager.SecurityProtocol =  SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;
                System.IO.Directory.CreateDirectory(bionovaPath);
                var serials = GetSerialsTrazantosConected();
                foreach (var serial in serials)
                {
                    string calib_file = serial + "_calibration_file.txt";
                    try
                    {
                        // Downloading to a "temp" name first leaves any existing calibration file
                        // untouched if the download fails.
                        using (WebClient client = new WebClient())
                            client.DownloadFile(incubatorsPath + calib_file, bionovaPath + calib_file + "temp");
                        // The old file is deleted first because File.Move throws when the
                        // destination exists.
                        if (System.IO.File.Exists(bionovaPath + calib_file))
                        {
                            System.IO.File.Delete(bionovaPath + calib_file);
                        }
                        System.IO.File.Move(bionovaPath + calib_file + "temp", bionovaPath + calib_file);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Capaz el archivo no existe: " + e.Message);
                    }
                }
        }
        static List<string> GetSerialsTrazantosConected()
        {
            List<string> serialsTrazantos = new List<string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_PNPEntity WHERE (((PNPDeviceID LIKE '%VID_07B3%' AND PNPDeviceID LIKE '%PID_1439%'))) "))
            {
                foreach (ManagementBaseObject usb in searcher.Get())
                {
                    try
                    {
                        string Device_ID = usb.GetPropertyValue("PNPDeviceID").ToString();
                        // Takes the text after the product marker, e.g.
                        // "USB\VID_07B3&PID_1439\ABC123" gives "ABC123". Without the marker, index
                        // 1 throws and the device is skipped.
                        Device_ID = Device_ID.Split(new String[] { @"PID_1439\" }, StringSplitOptions.None)[1];
                        serialsTrazantos.Add(Device_ID);
                    }
                    catch (Exception)
                    {}
                }
            }
            return serialsTrazantos;
        }
       
    }
}
