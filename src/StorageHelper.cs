/*
 * Saves, loads and deletes objects as BinaryFormatter files named fileName plus ".gd" under
 * Application.persistentDataPath. Errors are caught and logged through UILogView instead of
 * thrown, and LoadData returns null for a missing file or any failure, so callers must check for
 * null before casting. Every call ends with a forced full garbage collection.
 */
using System;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

public class StorageHelper
{
    /// <summary>
    /// The data is cast to T before serializing, so an object of another type throws
    /// InvalidCastException, which is caught and logged; an existing file is opened for writing,
    /// otherwise a new one is created.
    /// </summary>
    public static void SaveData<T>(string fileName, object data)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            //  Tao thanh FileStream moi de ghi
            string datapath = Application.persistentDataPath + "/" + fileName + ".gd";
            if (File.Exists(datapath))
            {
                using (FileStream fs = File.Open(datapath, FileMode.OpenOrCreate))
                {
                    bf.Serialize(fs, (T)data);
                    fs.Close();
                    UILogView.Log("[SaveData] Done: " + fileName + " " + DateTime.Now + "\n" + datapath);
                }
            }
            else
            {
                using (FileStream fs = File.Create(datapath))
                {
                    bf.Serialize(fs, (T)data);
                    fs.Close();
                    UILogView.Log("[SaveData] Done: " + fileName + "\n" + datapath);
                }
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[SaveData] Exception: " + fileName + " " + ex.Message);

        }
        finally
        {
            // The finally block also runs after the early returns in the try; the second Collect
            // reclaims objects whose finalizers ran during the wait.
            GC.Collect();            //  Thu gom rac ngay lap tuc
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }

    /// <summary>
    /// The result comes back as object, so the caller casts it; a stored object that is not a T
    /// fails the cast and yields null.
    /// </summary>
    public static object LoadData<T>(string fileName)
    {
        try
        {
            T ret = default;
            string datapath = Application.persistentDataPath + "/" + fileName + ".gd";
            if (File.Exists(datapath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                //Open file for reading
                using (FileStream fs = File.Open(datapath, FileMode.Open))
                {
                    ret = (T)bf.Deserialize(fs);
                    fs.Close();
                    UILogView.Log("[LoadData] Done: " + fileName);
                }
                return ret;

            }
            else
            {
                UILogView.LogError("[LoadData] Error " + fileName + " NOT found");
                return null;
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[LoadData]: Exception: " + fileName + " " + ex.Message);
            return null;
        }
        finally
        {
            GC.Collect();            //  Thu gom rac ngay lap tuc
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }

    /// <summary>
    /// A missing file is only logged, never treated as an exception.
    /// </summary>
    public static void DeleteData(string fileName)
    {
        try
        {
            string datapath = Application.persistentDataPath + "/" + fileName + ".gd";
            if (File.Exists(datapath))
            {
                File.Delete(datapath);
            }
            else
            {
                UILogView.LogError("[DeleteData] Error " + fileName + " NOT found");
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[DeleteData]: Exception: " + fileName + " " + ex.Message);
        }
        finally
        {
            GC.Collect();          //  Thu gom rac ngay lap tuc
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }

   
}
