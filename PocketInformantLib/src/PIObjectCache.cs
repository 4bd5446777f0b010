/*
 * Keeps one encrypted XML file per entity type. Reads decrypt and deserialize the file into a
 * dictionary keyed by uid. Updates and removals read the whole file, change the dictionary, then
 * rewrite the whole file. Path, key and IV are shared by every method, so CachePath must be set
 * before any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PocketInformantLib
{
	public class PIObjectCache
	{
		public PIObjectCache()
		{
		}
		
		private string _cachePath;

		public string CachePath
		{
			get { return _cachePath; }
			set { _cachePath = value; }
		}

		/// <summary>
		/// An upsert: an incoming object replaces a cached one with the same uid or is added, and a
		/// null list just rewrites the current cache.
		/// </summary>
		public void CacheUpdate<T> (List<T> piChangedObjects)
		{
			Dictionary<string, T> cacheObjects = CacheRead<T>();

			if (piChangedObjects != null)
			{
				foreach (T p in piChangedObjects)
				{
					// T must derive from PIEntity, or the as cast gives null and reading uid
					// throws.
					if (cacheObjects.ContainsKey((p as PIEntity).uid))
					{
						cacheObjects [(p as PIEntity).uid] = p;
					}
					else
					{
						cacheObjects.Add((p as PIEntity).uid, p);
					}
				}
			}
			
			CacheWrite<T> (new List<T> (cacheObjects.Values));
		}

		public void CacheRemove<T> (string[] piDeletedObjects)
		{
			// Uids not in the cache are skipped, and a null entry in the array makes
			// Dictionary.Remove throw.
			Dictionary<string, T> cachedObjects = CacheRead<T>();	
			
			if (piDeletedObjects != null)
			{
				foreach (string id in piDeletedObjects)
				{
					cachedObjects.Remove (id);
				}
			}
			
			CacheWrite<T> (new List<T> (cachedObjects.Values));
		}
		
		/// <summary>
		/// Returns an empty dictionary when no file exists for T.
		/// </summary>
		public Dictionary<string, T> CacheRead<T> ()
		{
			string cachePath = this.GetObjectCachePath<T>();
			
			if (!File.Exists (cachePath))
			{
				return new Dictionary<string, T>();
			}
			
			Dictionary<string, T> pIEntities = new Dictionary<string, T>();

			using (Stream s = File.Open (cachePath, FileMode.Open))
			{
				// Create a TripleDESCryptoServiceProvider object.
				var des = new TripleDESCryptoServiceProvider();

				// Set the key and initialization vector.
				des.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_24_BYTES");
				des.IV = Encoding.UTF8.GetBytes("IV_8BYTE");

				des.Padding = PaddingMode.PKCS7;

				using (var cryptoStream = new CryptoStream(s, des.CreateDecryptor(), CryptoStreamMode.Read))
				{
					XmlTextReader reader = new XmlTextReader(cryptoStream);
					// Stops the reader from fetching external resources such as DTDs while
					// parsing.
					reader.XmlResolver = null;
					XmlSerializer xs = new XmlSerializer (typeof(List<T>));
					List<T> entries = null;
					try
					{
						// If deserialization fails, entries stays null and the caller gets an
						// empty dictionary.
						entries = (List<T>)xs.Deserialize (reader);
					}
					catch (InvalidOperationException)
					{
						// May be an issue with encryption key - ignore
					}

					if (entries != null)
					{
						foreach (T o in entries)
						{
							// When uids repeat in the file, the first copy is kept and later ones
							// are dropped.
							if (!pIEntities.ContainsKey((o as PIEntity).uid))
							{
								pIEntities.Add((o as PIEntity).uid, o);
							}
						}
					}

					return pIEntities;
				}
			}
		}
		
		public void CacheWrite<T> (List<T> entries)
		{
			string cachePath = this.GetObjectCachePath<T>();
			
			// OpenOrCreate does not truncate, so deleting first keeps bytes from a longer old file
			// from trailing the new content.
			if (File.Exists (cachePath))
			{
				File.Delete (cachePath);
			}
			
			using (Stream f = File.Open (cachePath, FileMode.OpenOrCreate))
			{
				// Create a TripleDESCryptoServiceProvider object.
				var des = new TripleDESCryptoServiceProvider();

				// Set the key and initialization vector.
				des.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_24_BYTES");
				des.IV = Encoding.UTF8.GetBytes("IV_8BYTE");

				des.Padding = PaddingMode.PKCS7;

				using (var cryptoStream = new CryptoStream(f, des.CreateEncryptor(), CryptoStreamMode.Write))
				{
					// The XML is written as UTF-16, and the reader detects this encoding when
					// parsing.
					XmlWriter writer = new XmlTextWriter(cryptoStream, System.Text.Encoding.Unicode);
					XmlSerializer xs = new XmlSerializer (typeof(List<T>));
					xs.Serialize (writer, entries);
				        
					// Required after CryptoStream.Write
					cryptoStream.FlushFinalBlock();
				}
			}
		}

		public bool CacheExists<T> ()
		{
			string cachePath = this.GetObjectCachePath<T>();
			return File.Exists (cachePath);
		}

		public string GetObjectCachePath<T> ()
		{
			// For CachePath "c" and T of PITask the file is "c.PITask.dat"; a null CachePath gives
			// ".PITask.dat".
			return _cachePath + "." + typeof(T).Name + ".dat";
		}
	}
}
