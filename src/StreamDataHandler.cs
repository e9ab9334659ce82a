/*
 * Fetches a collection's object data file for the StreamAssetHandler on the same GameObject, using
 * a state machine stepped once per frame. The init state reads the local cache or starts a web
 * request; downloading polls that request and caches the text; reading deserializes the text into
 * myCollection.goDataLookup. StreamAssetHandler polls this state and proceeds on done or marks its
 * collection failed on failed.
 */
using UnityEngine;
using System.IO;
using PelteTo;

    public class StreamDataHandler : MonoBehaviour
    {
		/// <summary>
		/// Starts as init, the enum's zero value, so the first Update begins loading.
		/// </summary>
		public State state;
		public string feedback;
		
		public enum State
		{
			init,
			downloading,
			reading,
			done,
			failed
		}
		
		private string dataString = string.Empty;
		
		private PelteTo.CollectionManager.CACollection myCollection;
		private WWW myWWW;
		
		private void State_Init()
		{
			StreamAssetHandler assetHandler = GetComponent<StreamAssetHandler>();
			if (assetHandler == null) 
			{
				Debug.LogError("Could not get StreamAssetHandler");
				state = State.failed;
				return;
			}
			
			myCollection = assetHandler.myCollection;
			string fileName = myCollection.meta.dataFileName;
			
			bool streamFromWeb = true;
			
			if (ApplicationVariables.isLocal)
			{
				bool dataExists = false;
				
				string fileURL = PathManager.use.localDataDirectory + "/" + fileName;

				// A read that throws IOException leaves dataExists false and falls back to the web
				// URL.
				if (File.Exists(fileURL))
				{                       
					try
					{
						using(TextReader tr = new StreamReader(fileURL))
						{
							dataString = tr.ReadToEnd();
							
							dataExists = true;
						}
                    } catch (IOException ioe) {
					Debug.Log("Read Data File exception caught! " + ioe.ToString());
                    }
				}
				
				if (dataExists) 
				{
					state = State.reading;
					streamFromWeb = false;
				}
			}
			
			if (streamFromWeb) 
			{
				string dataURL = PathManager.use.webDataURL + "/" + fileName;
				
				myWWW = new WWW(dataURL);
				
				state = State.downloading;
			}
		}
		
		
		private void State_Download()
		{
			if (!string.IsNullOrEmpty(myWWW.error))
			{
				feedback = string.Format("WWW Error for Asset {0}: {1}", myWWW.url, myWWW.error);
				Debug.LogError(myWWW.url + " failed to stream");
				myWWW.Dispose();
				state = State.failed;
			}
			else if (myWWW.isDone)
			{				
				dataString = myWWW.text;

				// The downloaded text is cached for later local runs; write failures are ignored.
				if (ApplicationVariables.isLocal)
				{
					string fileURL = PathManager.use.localDataDirectory + "/" + myCollection.meta.dataFileName;
					
					try 
					{
						using (StreamWriter sw = new StreamWriter(fileURL))
						{
							sw.Write(myWWW.text);
						}
					}
					catch
					{
						//Do nothing.
					}
				}
				
				myWWW.Dispose();
				state = State.reading;
				
			}
			else
			{
				feedback = string.Format("Downloading {0}: {1}", myWWW.url, myWWW.progress);
			}
		}
		
		private void State_Reading()
		{
			CollectionDataFile dataFile = Utilities.Deserialize<CollectionDataFile>(dataString);
			
			// A name already present keeps its first record; later duplicates are skipped instead
			// of throwing.
			foreach (CAData soData in dataFile.objectData) 
			{
				if (!myCollection.goDataLookup.ContainsKey(soData.goName)) 
				{
					myCollection.goDataLookup.Add(soData.goName, soData);	
				}
			}
			
			state = State.done;
		}
		
		/// <summary>
		/// The done and failed states have no branch, so the handler does no more work once it
		/// reaches either.
		/// </summary>
		void Update()
		{
			if (state == State.init) 
			{
				State_Init();
			}
			else if (state == State.downloading) 
			{
				State_Download();	
			}
			else if (state == State.reading) 
			{
				State_Reading();
			}
		}
		
		
	}
