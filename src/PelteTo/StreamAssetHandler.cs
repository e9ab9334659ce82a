/*
 * Streams one collection's model asset bundles in ascending lodLevel order and builds them into
 * the scene, using a state machine stepped once per frame from Update. Start adds a
 * StreamDataHandler to the same GameObject and waits until that handler has filled
 * myCollection.goDataLookup. Each bundle is then read from the local cache or downloaded,
 * decrypted when a keyphrase applies, turned into an AssetBundle, and its chosen GameObject is
 * instantiated beside this object. The first pass attaches data to the model through ApplyData;
 * later passes hand the new model to ApplyHighRes through ApplyLOD. The fields progress and
 * feedback carry status, and myCollection.state reports streaming, ready or failed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace PelteTo
{
		public class StreamAssetHandler : MonoBehaviour
		{
				/// <summary>
				/// Must be set before StreamDataHandler's first Update, which reads meta from it;
				/// this class also reads meta, collectionName and goDataLookup from it.
				/// </summary>
				public CollectionManager.CACollection myCollection; 
				public string feedback = string.Empty; 
				public float progress;
				
				private string modelExtention {
						get { return ProductManager.use.assetBundleExtention; }
				}
				
				/// <summary>
				/// Reports -1 until a bundle has been taken from the queue, and again once the
				/// queue runs out and currentAsset becomes null.
				/// </summary>
				public int currentLOD {
						get {
								if (currentAsset != null) {
										return currentAsset.lodLevel;
								}
								return -1;
						}
				}
				
				private CollectionLODAsset currentAsset;
		
				public State state;
		
				/// <summary>
				/// Holds the current bundle's raw bytes as read or downloaded; they stay
				/// undecrypted so they can be written back to the local cache.
				/// </summary>
				private byte[] assetBundleBytes;
				private AssetBundleCreateRequest createBundleRequest;
				private WWW currentWWW;
				private AssetBundleRequest assetBundleRequest;
	
				/// <summary>
				/// Set only by the non-async path in State_MakeBundle and instantiated in
				/// State_Loading_NonAsync.
				/// </summary>
				private Object LoadAssetObject;
	
				/// <summary>
				/// Root of the first-pass model, set by ApplyData; ApplyLOD depends on it, so later
				/// passes rely on pass 0 having completed.
				/// </summary>
				private Transform rootObject;
				private StreamDataHandler dataHandler;
		
				/// <summary>
				/// Is 0 for the first bundle and grows by one for each further bundle; it decides
				/// between ApplyData and ApplyLOD.
				/// </summary>
				private int lodPass = 0;
		
				/// <summary>
				/// Work queue copied from the collection meta; GetQueuedAssetBundle removes each
				/// entry as it is taken.
				/// </summary>
				private List<CollectionLODAsset> lodAssetsToLoad = new List<CollectionLODAsset> ();
				/// <summary>
				/// Collection names whose bundles are loaded without decryption even when a
				/// keyphrase is set.
				/// </summary>
				private List<string> Unity5CreatedModels = new List<string>();
		
				/// <summary>
				/// Per-model overrides, looked up by collection name in State_MakeBundle and by the
				/// first loaded asset's name in State_Loading.
				/// </summary>
				private Dictionary<string, LoadMethod> LoadMethodList = new Dictionary<string, LoadMethod>();
				
				/// <summary>
				/// States advance waitingForData, init, downloadingAssetBundle (skipped when a
				/// local copy is read), decryptingAssetBundle, makingBundle, then loading or
				/// loading_NonAsync, then loaded. The loaded state loops back to init for the next
				/// bundle. Update has no branch for failed, so that state ends all work.
				/// </summary>
				public enum State
				{
						init,
						waitingForData,
						downloadingAssetBundle,
						decryptingAssetBundle,
						makingBundle,
						loading,
						loaded,
						failed,
						
						loading_NonAsync
				}
	
				/// <summary>
				/// BundleNumToLoad is an index into a list of loaded assets, not a count. With
				/// LoadAsync false, State_MakeBundle loads every GameObject synchronously and picks
				/// that index. With LoadAsync true the index is used only when State_Loading finds
				/// the entry by the first asset's name.
				/// </summary>
				struct LoadMethod
				{
						public bool LoadAsync;
						public int BundleNumToLoad;
						
						/// <summary>
						/// Defaults the asset index to 1.
						/// </summary>
						public LoadMethod(bool async){
								LoadAsync = async;
								BundleNumToLoad = 1;
						}
						
						/// <summary>
						/// Always asynchronous; only the asset index is set.
						/// </summary>
						public LoadMethod(int bundle){
								LoadAsync = true;
								BundleNumToLoad = bundle;
						}
						
						public LoadMethod(bool async, int bundle){
								LoadAsync = async;
								BundleNumToLoad = bundle;
						}
				}

		
		void Start ()
				{		
						// The data handler finds this component through GetComponent, so both must
						// live on the same GameObject.
						dataHandler = gameObject.AddComponent<StreamDataHandler>();
						state = State.waitingForData;
	
						//Custom method to load model in instead of using bundle[1:end]
						LoadMethodList.Add("allasaurus", new LoadMethod(1));
						// Dictionary.Add throws on a duplicate key, so each model name may appear
						// only once in this table.
						LoadMethodList.Add("clock", new LoadMethod(0));
						// For example, "alternator" with (false, 1) makes State_MakeBundle load
						// all of its GameObjects and instantiate the second one.
						LoadMethodList.Add("alternator", new LoadMethod(false, 1));
						LoadMethodList.Add("bevel_gear", new LoadMethod(false, 1));
						LoadMethodList.Add("worm_gear", new LoadMethod(false, 1));
						LoadMethodList.Add("w16", new LoadMethod(false, 1));
						LoadMethodList.Add("2speed_gearbox", new LoadMethod(false, 1));
						LoadMethodList.Add("straight-8", new LoadMethod(false, 1));
						LoadMethodList.Add("simple_I4", new LoadMethod(false, 1));
						LoadMethodList.Add("helical_gears", new LoadMethod(false, 1));
						LoadMethodList.Add("hydraulic_cylinder", new LoadMethod(false, 1));
						LoadMethodList.Add("Vertical_Steam_Engine", new LoadMethod(false, 1));
						LoadMethodList.Add("auto_transmission", new LoadMethod(false, 0));
						LoadMethodList.Add("Reduction_Gear", new LoadMethod(false, 1));
						LoadMethodList.Add("gearbox_with_motor", new LoadMethod(false, 0));
						LoadMethodList.Add("I4", new LoadMethod(false, 1));
						LoadMethodList.Add("M72", new LoadMethod(false, 1));
						LoadMethodList.Add("manual_transmission", new LoadMethod(false, 1));
						LoadMethodList.Add("rack_in_pinion", new LoadMethod(false, 0));
						LoadMethodList.Add("modello_single", new LoadMethod(false, 1));
						LoadMethodList.Add("Diplodocus", new LoadMethod(false, 0));
						LoadMethodList.Add("CA_Arenavirus", new LoadMethod(1));
						LoadMethodList.Add("Human_Cell", new LoadMethod(false, 0));
						LoadMethodList.Add("HD_Intro_Human_arteries", new LoadMethod(true, 1));
						LoadMethodList.Add("rotax_4cyl", new LoadMethod(false, 1));
						LoadMethodList.Add("50_V8", new LoadMethod(false, 1));
						LoadMethodList.Add("beetle", new LoadMethod(false, 1));
						
						Unity5CreatedModels.Add("cotton");
						Unity5CreatedModels.Add("Saturn");
						Unity5CreatedModels.Add("human_skeleton");
				}
		
		private void GetFirstBundle ()
				{
						// Copied into a new list, so taking entries from the queue does not shrink
						// myCollection.meta.lodAssetBundles.
						lodAssetsToLoad = new List<CollectionLODAsset> (myCollection.meta.lodAssetBundles);
						currentAsset = GetQueuedAssetBundle ();
		
						if (currentAsset == null) {
								Debug.LogError ("Problem getting first LOD asset bundle data for " + myCollection.collectionName);
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
								return;
						}
				
						myCollection.state = CollectionManager.CACollection.State.streaming;
						// The init state starts reading or downloading currentAsset on the next
						// Update.
						state = State.init;
				}
		
		/// <summary>
		/// Takes the queued bundle with the lowest lodLevel; ties keep the earliest entry because
		/// the comparison is strict. Example: levels [2, 0, 1] return the level-0 bundle and leave
		/// [2, 1]. An empty queue, or a chosen level below zero, returns null and removes nothing.
		/// </summary>
		private CollectionLODAsset GetQueuedAssetBundle ()
				{
						int assetLod = -1;
						CollectionLODAsset outAsset = null;
		
						foreach (CollectionLODAsset assetBundle in lodAssetsToLoad) {
								int bundleLODLevel = assetBundle.lodLevel;
								if (assetLod < 0 || assetLod > bundleLODLevel) {
										assetLod = bundleLODLevel;
										outAsset = assetBundle;
								}
						}
		
						if (assetLod >= 0) {
								lodAssetsToLoad.Remove (outAsset);
						} else {
								outAsset = null;
						}
						return outAsset;
				}
		
		/// <summary>
		/// Runs at most one state step per frame.
		/// </summary>
		void Update ()
				{
						if (state == State.waitingForData) {
								State_WaitingForData ();
						} else if (state == State.init) {
								State_Init ();
						} else if (state == State.downloadingAssetBundle) {
								State_Download ();
						} else if (state == State.decryptingAssetBundle) {
								State_Decrypting ();
						} else if (state == State.makingBundle) {
								State_MakeBundle ();
						} else if (state == State.loading) {
								State_Loading ();
						} else if (state == State.loaded) {
								State_Loaded ();
						} else if(state == State.loading_NonAsync){
								State_Loading_NonAsync();
						}
				}
				
		private void State_WaitingForData ()
				{
						// Polls the data handler; nothing advances until it reports done or
						// failed.
						if (dataHandler.state == StreamDataHandler.State.done) {
								GetFirstBundle ();
						} else if (dataHandler.state == StreamDataHandler.State.failed) {
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
						} else{
								feedback = "Waiting for data";
						}
				}
		
		private void State_Init ()
				{
		
						// Bundles above CollectionManager's current streamLODLevel stay parked in
						// init and are rechecked every frame, so raising streamLODLevel releases
						// them.
						if (currentAsset.lodLevel > CollectionManager.use.streamLODLevel) {
								feedback = "Waiting for LOD level";
								return;
						}
		
						bool downloadNeeded = true;
		
						// With local caching, an existing file is read whole and goes straight to
						// decryption; an IOException leaves downloadNeeded true, so the bundle is
						// fetched from the web URL instead.
						if (ApplicationVariables.isLocal) {
								string fileURL = PathManager.use.localModelDirectory + "/" + currentAsset.assetBundleFilename;
				
								if (File.Exists (fileURL)) {
										Debug.Log ("File is local: " + fileURL);
					
										try {
												using (FileStream fs = new FileStream(fileURL, FileMode.Open, FileAccess.Read)) {   
							
														BinaryReader reader = new BinaryReader (fs);
							
														assetBundleBytes = reader.ReadBytes ((int)fs.Length);
							
														reader.Close ();
														fs.Dispose ();
							
														downloadNeeded = false;
														state = State.decryptingAssetBundle;
												}
					
										} catch (IOException) {
												downloadNeeded = true;
										} 						
								}
						}
		
						if (downloadNeeded) {
								
								string assetURL = PathManager.use.webModelURL + "/" + currentAsset.assetBundleFilename;
				
								Debug.Log ("File needs to be downloaded: " + assetURL);
								currentWWW = new WWW (assetURL);
								state = State.downloadingAssetBundle;
								feedback = "WWW initiated for Asset";
						}
				}
		
		private void State_Download ()
				{
						// The error check comes before isDone, so a finished request that reports
						// an error fails the collection instead of its bytes being used.
						if (!string.IsNullOrEmpty (currentWWW.error)) {
								feedback = string.Format ("WWW Error for Asset {0}: {1}", currentWWW.url, currentWWW.error);
								Debug.LogError (currentAsset.assetBundleFilename + " failed to stream");
								currentWWW.Dispose ();
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
						} else if (currentWWW.isDone) {
								assetBundleBytes = currentWWW.bytes;
								currentWWW.Dispose ();
								state = State.decryptingAssetBundle;
								// Reset so the next stage's progress starts from zero.
								progress = 0f;
						} else {
								progress = currentWWW.progress;
								feedback = string.Format ("Downloading {0}: {1}", currentWWW.url, currentWWW.progress);
						}
				}
		
		private void State_Decrypting ()
				{
						if (assetBundleBytes == null || assetBundleBytes.Length == 0) {
								Debug.LogError ("Asset bundle byte array is empty or null");
								feedback = "There is a problem with the asset bundle byte array";
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
								return;
						}
		
						string keyphrase = ProductManager.use.assetKeyphrase;
			
						// The bytes load as they are when no keyphrase is configured or the
						// collection is listed in Unity5CreatedModels. Otherwise CryptKeeper
						// decrypts them using a name derived from the collection through
						// DataManifest and ModelManifest, plus ".csModel".
						if (string.IsNullOrEmpty (keyphrase) || Unity5CreatedModels.Contains(myCollection.collectionName)) {
								
								createBundleRequest = AssetBundle.LoadFromMemoryAsync (assetBundleBytes);
								state = State.makingBundle;
								
						} else {
								
								Debug.Log (ModelManifest.GetFilename(DataManifest.GetModelName(myCollection.collectionName)) + ".csModel");
								byte[] convertedModel = CryptKeeper.DecryptBytes (assetBundleBytes, keyphrase, ModelManifest.GetFilename(DataManifest.GetModelName(myCollection.collectionName)) + ".csModel", "ASSET_SALT_PLACEHOLDER");
			
								createBundleRequest = AssetBundle.LoadFromMemoryAsync (convertedModel);
								state = State.makingBundle;
								
						}
			
						// Writes the bytes as received, not the decrypted ones, so a cached file
						// goes through this same decryption when it is read back; write failures
						// are ignored.
						if (ApplicationVariables.isLocal) {

								string fileURL = PathManager.use.localModelDirectory + "/" + currentAsset.assetBundleFilename;
				
								try {
										using (FileStream fs = new FileStream(fileURL, FileMode.Create, FileAccess.Write, FileShare.Read)) {
												fs.Write (assetBundleBytes, 0, assetBundleBytes.Length);
										}
								} catch {
												//Do nothing.
								}
						}
				}
		
		private void State_MakeBundle ()
				{
						if (createBundleRequest == null) {
								Debug.LogError ("createBundleRequest is empty or null");
								feedback = "There is a problem with the asset bundle byte array";
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
								return;
						}
			
						// The asynchronous creation is polled each frame, and the bundle is
						// checked only after isDone.
						if (createBundleRequest.isDone) {
			
								if (createBundleRequest.assetBundle == null) {
										Debug.LogError ("createBundleRequest is empty or null");
										feedback = "There is a problem with the asset bundle byte array";
										myCollection.state = CollectionManager.CACollection.State.failed;
										state = State.failed;
										return;
								}
								
								// Collections with a LoadAsync false entry load every GameObject
								// at once and take the configured index; for example,
								// "auto_transmission" with (false, 0) uses the first.
								if(LoadMethodList.ContainsKey(myCollection.collectionName)){									
										if(LoadMethodList[myCollection.collectionName].LoadAsync == false){
												Object[] objectList = createBundleRequest.assetBundle.LoadAllAssets(typeof(GameObject));
												LoadAssetObject = objectList[LoadMethodList[myCollection.collectionName].BundleNumToLoad];	
												state = State.loading_NonAsync;
												return;
										}	
								}
			
								// Otherwise the bundle's object named by rootObjectName is
								// requested asynchronously.
								assetBundleRequest = createBundleRequest.assetBundle.LoadAssetAsync (currentAsset.rootObjectName, typeof(GameObject));
								state = State.loading;
						} else {				
				
								progress = createBundleRequest.progress;
								feedback = "Making asset bundle";
						}
				}

		private void State_Loading_NonAsync(){
				GameObject assetBundleChild = (GameObject)Instantiate (LoadAssetObject);
	
						if (assetBundleChild == null) {
								Debug.LogError ("Created Game Object empty or null");
								myCollection.state = CollectionManager.CACollection.State.failed;
								state = State.failed;
								return;
						}
			
						// The model becomes a sibling of this streamer under the same parent,
						// placed at that parent's origin with no local rotation.
						assetBundleChild.transform.parent = this.transform.parent;
						assetBundleChild.transform.localPosition = Vector3.zero;
						assetBundleChild.transform.localRotation = Quaternion.identity;
			
						// Only the first bundle gets data attached; later ones feed the
						// higher-resolution swap.
						if (lodPass == 0) {
								ApplyData (assetBundleChild);	
						} else {
								ApplyLOD (assetBundleChild);
						}
						state = State.loaded;
						feedback = string.Format ("{0} streaming is complete!", currentAsset.assetBundleFilename);
		}
				
				
						
		private void State_Loading ()
				{
			
						if (assetBundleRequest.isDone) {
								
								GameObject assetBundleChild = null;
			
								// For the FullBody product, the last entry of allAssets is
								// instantiated, but only when the request's asset is non-null.
								if (ProductManager.use.product == ProductManager.Product.FullBody) {
					
										if (assetBundleRequest.asset != null) {
												assetBundleChild = (GameObject)Instantiate (assetBundleRequest.allAssets [assetBundleRequest.allAssets.Length - 1]);
										}
					
								} else {
					
										// For other products, a named bundle supplies its
										// mainAsset. Otherwise a chain of rules picks from
										// allAssets: first a preset index keyed by the first
										// asset's name, then the first asset whose lossy x scale
										// is not 1, then the first whose first child has local x
										// scale 1, and finally the last asset.
										if (createBundleRequest.assetBundle.name.Length > 0) {
							
												assetBundleChild = (GameObject)Instantiate (createBundleRequest.assetBundle.mainAsset);
												
										} else if (assetBundleRequest.asset != null) {										
												bool specialFound = false;
												GameObject firstObject = (GameObject)assetBundleRequest.allAssets[0];												
												
												if(LoadMethodList.ContainsKey(firstObject.name)){
														int num = LoadMethodList[firstObject.name].BundleNumToLoad;												
														Debug.Log("Using preset load method: " + num);
														assetBundleChild = (GameObject)Instantiate(assetBundleRequest.allAssets[num]);
														specialFound = true;
												}	
												
												if(!specialFound){																						
														foreach(Object o in assetBundleRequest.allAssets){
																GameObject g = (GameObject)o;
																if(g.transform.lossyScale.x != 1.0f){
																		assetBundleChild = (GameObject)Instantiate(o);	
																		specialFound = true;
																		break;
																}
														}	
												}
												
												if(!specialFound){
														foreach(Object o in assetBundleRequest.allAssets){
																GameObject g = (GameObject)o;																
																if(g.transform.childCount > 0){
																		if(g.transform.GetChild(0).localScale.x == 1.0f){
																				assetBundleChild = (GameObject)Instantiate(o);
																				specialFound = true;
																				break;
																		}
																}
														}
												}
												
												if(!specialFound){
														assetBundleChild = (GameObject)Instantiate (assetBundleRequest.allAssets [assetBundleRequest.allAssets.Length - 1]);						
												}
										}
					
								}
			
								// Any path that leaves no instance fails the collection.
								if (assetBundleChild == null) {
										Debug.LogError ("Created Game Object empty or null");
										myCollection.state = CollectionManager.CACollection.State.failed;
										state = State.failed;
										return;
								}
			
								assetBundleChild.transform.parent = this.transform.parent;
								assetBundleChild.transform.localPosition = Vector3.zero;
								assetBundleChild.transform.localRotation = Quaternion.identity;
			
								if (lodPass == 0) {
										ApplyData (assetBundleChild);	
								} else {
										ApplyLOD (assetBundleChild);
								}
								state = State.loaded;
								feedback = string.Format ("{0} streaming is complete!", currentAsset.assetBundleFilename);

                        } else {
								progress = assetBundleRequest.progress;
								feedback = string.Format ("Loading {0}: {1}", currentAsset.assetBundleFilename, progress);
						}
				}
		
		private void State_Loaded ()
				{
						// Frees the bundle whose model is made, then moves to the next LOD level;
						// with none left the collection is marked ready and this streamer removes
						// itself.
						createBundleRequest.assetBundle.Unload (false);
						currentAsset = GetQueuedAssetBundle ();
						if (currentAsset == null) {
								myCollection.state = CollectionManager.CACollection.State.ready;
								Destroy (gameObject);
						} else {
								// Raising lodPass sends the next model through ApplyLOD instead of
								// ApplyData. Returning to init re-applies the streamLODLevel gate
								// to the new bundle.
								lodPass++;
								currentWWW = null;
								state = State.init;
						}
				}
		
		/// <summary>
		/// Tags the model with the collection name and walks every active Transform under it,
		/// including the root. Children whose name has an entry in goDataLookup are set up from
		/// that data. Of the rest, only molecular bonds and particle systems get InitializeData,
		/// while lights are switched off. The root is kept for later LOD passes.
		/// </summary>
		private void ApplyData (GameObject root)
				{
		
						AssetName assetName = root.AddComponent<AssetName> ();
						assetName.assetName = myCollection.collectionName;
			
						Transform[] lodChildren = root.GetComponentsInChildren<Transform> ();
						foreach (Transform childT in lodChildren) {
				
								// An id is computed for every child, whether or not a branch below
								// uses it.
								string id = assetName.GetID (childT.gameObject);
								
								CAData soData;
				
								// Lookup is by GameObject name, so children with the same name
								// share one data record.
								if (myCollection.goDataLookup.TryGetValue (childT.name, out soData)) {
					
										InitializeData initData = childT.gameObject.AddComponent<InitializeData> ();
										initData.forceActive = myCollection.setAllActive;
										initData.SetToData (soData, id);
                                               
										// temp fix to deactivate unintended ParticleSystems (e.g. for infliuenza, where they have only a representative particle system)
                        				ParticleSystem particleSystem = childT.gameObject.GetComponent<ParticleSystem>();
                        				if (particleSystem != null)
                        				{
                            				childT.gameObject.SetActive(false);
                        				}
								} else {
										DrawMolecularBond drawMoleculeScript = childT.GetComponent<DrawMolecularBond>();
										if (drawMoleculeScript != null){
												InitializeData initData = childT.gameObject.AddComponent<InitializeData>();
												initData.forceActive = true;
												initData.ApplySceneObjectOnly(id, true);
										} else {
												Light light = childT.GetComponent<Light>();
												if (light != null) {
														light.gameObject.SetActive(false);
												} else {                               
														ParticleSystem particleSystem = childT.GetComponent<ParticleSystem>();
														if (particleSystem != null) {
																InitializeData initData = childT.gameObject.AddComponent<InitializeData>();
																initData.forceActive = true;
																initData.ApplySceneObjectOnly(id, false);
																foreach(Material mat in particleSystem.GetComponent<Renderer>().materials) {
																		// Reassigns each material's shader by looking up its
																		// name with Shader.Find, so the particle materials
																		// use the shader of that name that the running
																		// player has.
																		mat.shader = Shader.Find(mat.shader.name);
																}
														}
												}
										}
								}
						}
			
						rootObject = root.transform;
				}
		
		/// <summary>
		/// Sets abort on every ApplyHighRes already on the first-pass root, then adds a new one
		/// pointing at this model, so only the newest component is left un-aborted. Requires
		/// rootObject from ApplyData.
		/// </summary>
		private void ApplyLOD (GameObject lodRoot)
				{
						ApplyHighRes[] components = rootObject.GetComponents<ApplyHighRes> ();
						foreach (ApplyHighRes comp in components) {
								comp.abort = true;
						}
			
						ApplyHighRes applyScript = rootObject.gameObject.AddComponent<ApplyHighRes> ();
						applyScript.lodReference = lodRoot.transform;
				}
		}
}
