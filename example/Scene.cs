// The scene the host loads, as Unity would load it from the project's scene file: the managers,
// the focus camera with its transition and click scripts, and a collection streamed by a
// StreamAssetHandler. The example and the tests both build it and step its frames.
using System.Linq;
using System.Threading;
using UnityEngine;
using PelteTo;

public class Scene
{
	public FocusCamera focusCamera;
	public Transform collectionRoot;
	public StreamAssetHandler handler;
	public CollectionManager.CACollection collection;

	public Scene(string webURL, string localFolder, int streamLODLevel)
	{
		Engine.NewScene();
		GameObject managers = new GameObject("Managers");
		managers.AddComponent<ApplicationVariables>();
		ApplicationVariables.isLocal = true;
		managers.AddComponent<ProductManager>();
		PathManager paths = managers.AddComponent<PathManager>();
		paths.localModelDirectory = localFolder;
		paths.localDataDirectory = localFolder;
		paths.webModelURL = webURL;
		paths.webDataURL = webURL;
		managers.AddComponent<CollectionManager>().streamLODLevel = streamLODLevel;

		focusCamera = new GameObject("Camera").AddComponent<FocusCamera>();
		// Each on an object of its own: SendMessage reaches every script of an object, and both
		// take an iTween's TweeenUpdate.
		new GameObject("Transition").AddComponent<FC_Transition>();
		new GameObject("FocusOnClick").AddComponent<FCam_FocusOnClick>();
		Engine.Frame(0f);
	}

	/// <summary>
	/// A collection root whose child streams the collection: one bundle a level, in order.
	/// </summary>
	public void AddCollection(string name, string dataFile, string[] lodFiles)
	{
		collectionRoot = new GameObject(name).transform;
		GameObject streamer = new GameObject("Streamer");
		streamer.transform.parent = collectionRoot;
		handler = streamer.AddComponent<StreamAssetHandler>();
		collection = new CollectionManager.CACollection { collectionName = name };
		collection.meta.dataFileName = dataFile;
		collection.meta.lodAssetBundles = lodFiles.Select((file, level) => new CollectionLODAsset { lodLevel = level, assetBundleFilename = file, rootObjectName = name }).ToList();
		handler.myCollection = collection;
	}

	/// <summary>
	/// Plays frames until the collection is ready or failed, or maxFrames have passed.
	/// </summary>
	public void Stream(int maxFrames = 400)
	{
		for (int frame = 0; frame < maxFrames && !Ended(); frame++)
		{
			Engine.Frame(0.02f);
			Thread.Sleep(5);
		}
	}

	private bool Ended()
	{
		return collection.state == CollectionManager.CACollection.State.ready || collection.state == CollectionManager.CACollection.State.failed;
	}

	/// <summary>
	/// What the streaming reported; the data handler's word where the data failed.
	/// </summary>
	public string Feedback()
	{
		StreamDataHandler data = handler.GetComponent<StreamDataHandler>();
		return data != null && data.state == StreamDataHandler.State.failed ? data.feedback : handler.feedback;
	}

	public void Run(float seconds, float deltaTime = 0.1f)
	{
		for (float time = 0f; time < seconds; time += deltaTime)
		{
			Engine.Frame(deltaTime);
		}
	}
}
