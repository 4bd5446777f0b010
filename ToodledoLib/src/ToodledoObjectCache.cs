/*
 * Keeps a local copy of service objects in one encrypted file per type, named from CachePath plus
 * the type name. Reading opens the file, decrypts it with Triple DES through a CryptoStream and
 * deserializes a List<T> into a dictionary keyed by each object's id. CacheUpdate and CacheRemove
 * both load the whole dictionary with CacheRead, change it in memory, then pass every value to
 * CacheWrite, which deletes and fully rewrites the file. T has to be castable to ToodleDoEntity,
 * since each id is read through that cast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ToodledoLib
{
    /// <summary>
    /// This class is used to create and read the object cache from Toodledo objects
    /// </summary>
    public class ToodleDoObjectCache
    {
        /// <summary>
        /// Base path without extension; GetObjectCachePath appends a per-type suffix, so one value
        /// serves every type.
        /// </summary>
        private string _cachePath;
        
        /// <summary>
        /// Path to cache file
        /// </summary>
        public string CachePath
        {
            get { return _cachePath; }
            set { _cachePath = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ToodleDoObjectCache()
        {
        }

        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="piChangedObjects">List of new or modified Toodledo Objects</param>
        public void CacheUpdate<T>(List<T> piChangedObjects)
        {
            // Merging through the dictionary means an incoming object whose id is already cached
            // replaces the stored one, a new id is added, and entries not in the list stay; if the
            // list repeats an id, the last copy wins.
            Dictionary<string, T> loDictionary = CacheRead<T>();
            // A null list still rewrites the existing contents, which also creates an empty cache
            // file when none existed.
            if (piChangedObjects != null)
            {
                foreach (var t in piChangedObjects)
                {
                    // The cast goes through object because T is unconstrained and C# rejects a
                    // direct cast from T to a class type; a null id makes ContainsKey throw
                    // ArgumentNullException.
                    if (loDictionary.ContainsKey(((ToodleDoEntity)(object)t).id))
                    {
                        loDictionary[((ToodleDoEntity)(object)t).id] = t;
                    }
                    else
                    {
                        loDictionary.Add(((ToodleDoEntity)(object)t).id, t);
                    }
                }
            }
            CacheWrite<T>(new List<T>(loDictionary.Values));
        }

        /// <summary>
        /// Removes the specified objects from the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="piDeletedObjects"></param>
        public void CacheRemove<T>(string[] piDeletedObjects)
        {
            Dictionary<string, T> loDictionary = CacheRead<T>();
            if (piDeletedObjects != null)
            {
                foreach (var s in piDeletedObjects)
                {
                    // Dictionary.Remove just returns false for an id that is not cached, so
                    // unknown or repeated ids are ignored.
                    loDictionary.Remove(s); 
                }
            }
            CacheWrite<T>(new List<T>(loDictionary.Values));
        }

        /// <summary>
        /// Reads the cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>Dictionary of objects</returns>
        public Dictionary<string, T> CacheRead<T>()
        {
            Dictionary<string, T> loToodleDos = new Dictionary<string, T>();
            string loPath = GetObjectCachePath<T>();
            // A missing file is not an error: the result is an empty dictionary, which lets
            // CacheUpdate start a new cache.
            if (File.Exists(loPath))
            {
                // File.Open with only a mode opens for read and write with no sharing, so no other
                // handle can open the file during the read.
                using (Stream loStream = System.IO.File.Open(loPath, System.IO.FileMode.Open))
                {
                    // create the triple des provider
                    TripleDESCryptoServiceProvider loTripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
                    // Key, IV and padding must match CacheWrite exactly or decryption fails;
                    // Triple DES needs an IV of eight bytes and a key of a length it accepts.
                    loTripleDESCryptoServiceProvider.Key = Encoding.UTF8.GetBytes("CACHE_KEY_PLACEHOLDER_24");
                    loTripleDESCryptoServiceProvider.IV = Encoding.UTF8.GetBytes("IV_PLACE");
                    loTripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                    using (CryptoStream loCryptoStream = new CryptoStream(loStream, loTripleDESCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        XmlTextReader xtr;
                        xtr = new XmlTextReader(loCryptoStream);
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // named in the decrypted XML.
                        xtr.XmlResolver = null;

                        // The serializer type must match the List<T> that CacheWrite serializes.
                        var xs = new XmlSerializer(typeof(List<T>));
                        List<T> loEntries = null;
                        try
                        {
                            loEntries = (List<T>)xs.Deserialize(xtr);
                        }
                        catch (InvalidOperationException)
                        {
                            // File is corrupted, start with an empty cache
                        }
                        if (loEntries != null)
                        {
                            foreach (var t in loEntries)
                            {
                                // If the file holds one id twice, the first entry is kept and
                                // later ones are skipped.
                                if (!loToodleDos.ContainsKey(((ToodleDoEntity)(object)t).id))
                                {
                                    loToodleDos.Add(((ToodleDoEntity)(object)t).id, t);
                                }
                            }
                        }
                    }
                }
            }
            return loToodleDos;
        }

        /// <summary>
        /// Writes the cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entries">The entries.</param>
        public void CacheWrite<T>(List<T> entries)
        { 
            string loPath = GetObjectCachePath<T>();
            // Deleting first matters because OpenOrCreate does not truncate, so a shorter new
            // write would leave old bytes after it and break decryption.
            if (File.Exists(loPath))
            {
                File.Delete(loPath);
            }
            using (Stream loStream = System.IO.File.Open(loPath, FileMode.OpenOrCreate))
            {
                // create the triple des provider
                TripleDESCryptoServiceProvider loTripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
                loTripleDESCryptoServiceProvider.Key = Encoding.UTF8.GetBytes("CACHE_KEY_PLACEHOLDER_24");
                loTripleDESCryptoServiceProvider.IV = Encoding.UTF8.GetBytes("IV_PLACE");
                loTripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                using (CryptoStream cs = new CryptoStream(loStream, loTripleDESCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    XmlWriter xtw;
                    // XML is written as UTF-16, and CacheRead gives no encoding, leaving the
                    // reader to detect it from the stream.
                    xtw = new XmlTextWriter(cs, Encoding.Unicode);
                    var xs = new XmlSerializer(typeof(List<T>));
                    xs.Serialize(xtw, entries);
                    // Writes the final PKCS7-padded block before the streams are disposed.
                    cs.FlushFinalBlock();

                }
            }
        }

        /// <summary>
        /// Checks to see of the cache exists
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool CacheExists<T>()
        {
            // Only checks that the file exists; it does not open it, so a file that would fail to
            // decrypt still counts.
            string loPath = GetObjectCachePath<T>();
            return File.Exists(loPath);
        }

        /// <summary>
        /// Returns the path to the cache file based on the given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public string GetObjectCachePath<T>()
        {
            // The CachePath "cache" with T as ToodleDoNote gives cache.ToodleDoNote.dat; Type.Name
            // omits the namespace, so two types with the same simple name share one file.
            return _cachePath + "." + typeof(T).Name + ".dat";
        }
    }

}
