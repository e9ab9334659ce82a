/*
 * Streams a collection's data file and LOD bundles into a fresh Scene and checks the collection's
 * state and the model it builds. Folder writes the files, Heart registers the heart collection
 * with bundles lod0 and lod1, and Part and Mesh find built objects under collectionRoot by name.
 * Tests vary file sources, stream level, bundle levels, product and faults, then call Stream and
 * assert on state, active flags, meshes and feedback.
 */
using System;
using System.IO;
using System.Linq;
using PelteTo;
using UnityEngine;
using Xunit;

public class StreamTests
{
	/// <summary>
	/// Two entries share the name Ventricle and only the first sets active to false, which lets the
	/// test tell which entry wins.
	/// </summary>
	private const string Data = "<CollectionDataFile><objectData>"
		+ "<CAData><goName>Atrium</goName></CAData>"
		+ "<CAData><goName>Ventricle</goName><active>false</active></CAData>"
		+ "<CAData><goName>Ventricle</goName></CAData>"
		+ "</objectData></CollectionDataFile>";
	/// <summary>
	/// Lod0 names the low meshes plus parts with a Light, a DrawMolecularBond and a ParticleSystem;
	/// Lod1 names only the high meshes, so the final mesh names show whether LOD 1 was applied.
	/// </summary>
	private const string Lod0 = "UnityFS\nheart\n  Atrium MeshFilter:atrium_lo\n  Ventricle MeshFilter:ventricle_lo\n  Lamp Light\n  Bond DrawMolecularBond\n  Spark ParticleSystem Renderer\n";
	private const string Lod1 = "UnityFS\nheart\n  Atrium MeshFilter:atrium_hi\n  Ventricle MeshFilter:ventricle_hi\n";

	private static string Folder(params string[] namesAndTexts)
	{
		// A random name under the temp path gives each test its own folder; arguments must come as
		// name and text pairs, or namesAndTexts[i + 1] throws.
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		for (int i = 0; i < namesAndTexts.Length; i += 2)
		{
			File.WriteAllText(Path.Combine(folder, namesAndTexts[i]), namesAndTexts[i + 1]);
		}
		return folder;
	}

	private static Scene Heart(string webURL, string localFolder, int streamLODLevel)
	{
		Scene scene = new Scene(webURL, localFolder, streamLODLevel);
		scene.AddCollection("heart", "heart.xml", new[] { "heart.lod0", "heart.lod1" });
		return scene;
	}

	private static GameObject Part(Scene scene, string name)
	{
		// First throws if no transform has the name, so a missing part fails the test.
		return scene.collectionRoot.gameObject.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject;
	}

	private static string Mesh(Scene scene, string name)
	{
		return Part(scene, name).GetComponent<MeshFilter>().sharedMesh.name;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TwoLodsFromTheLocalFolderStreamIntoAReadyModel(bool setAllActive)
	{
		Scene scene = Heart("", Folder("heart.xml", Data, "heart.lod0", Lod0, "heart.lod1", Lod1), 1);
		scene.collection.setAllActive = setAllActive;
		scene.Stream();

		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
		// The handler and the LOD 1 copy are gone: the model stands alone beside where they were.
		Assert.Equal(1, scene.collectionRoot.childCount);
		Assert.Equal("heart", scene.collectionRoot.GetChild(0).GetComponent<AssetName>().assetName);
		Assert.Equal("heart/Ventricle", Part(scene, "Ventricle").GetComponent<InitializeData>().id);
		// The first data entry for a name wins.
		Assert.False(scene.collection.goDataLookup["Ventricle"].active);
		// Ventricle's data says inactive, yet setAllActive true leaves it active; Atrium has no
		// active element and stays active, while the Lamp part is not.
		Assert.Equal(setAllActive, Part(scene, "Ventricle").activeSelf);
		Assert.True(Part(scene, "Atrium").activeSelf);
		Assert.False(Part(scene, "Lamp").activeSelf);
		Assert.True(Part(scene, "Bond").GetComponent<InitializeData>().forceActive);
		Assert.True(Part(scene, "Spark").GetComponent<InitializeData>().forceActive);
		Assert.Equal("atrium_hi", Mesh(scene, "Atrium"));
		Assert.Equal("ventricle_hi", Mesh(scene, "Ventricle"));
	}

	[Fact]
	public void FromAFileUrlTheDataAndBundlesAreDownloadedIntoTheLocalFolder()
	{
		string web = Folder("heart.xml", Data, "heart.lod0", Lod0, "heart.lod1", Lod1);
		string local = Folder();
		// The source folder is reached through a file URL, so each file must turn up unchanged in
		// the empty local folder.
		Scene scene = Heart(new Uri(web).AbsoluteUri, local, 1);
		scene.Stream();

		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
		Assert.Equal(Data, File.ReadAllText(Path.Combine(local, "heart.xml")));
		Assert.Equal(Lod0, File.ReadAllText(Path.Combine(local, "heart.lod0")));
		Assert.Equal(Lod1, File.ReadAllText(Path.Combine(local, "heart.lod1")));
	}

	[Fact]
	public void TheSameCollectionStreamsAgainInANewScene()
	{
		string folder = Folder("heart.xml", Data, "heart.lod0", Lod0 + "  Again\n", "heart.lod1", Lod1 + "  Again\n");
		Heart("", folder, 1).Stream();
		// Loaded bundles outlive a scene, so each must have been unloaded once its model was made.
		Scene scene = Heart("", folder, 1);
		scene.Stream();
		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
	}

	[Fact]
	public void Lod1WaitsUntilTheStreamLevelReachesIt()
	{
		Scene scene = Heart("", Folder("heart.xml", Data, "heart.lod0", Lod0, "heart.lod1", Lod1), 0);
		// At stream level 0 the collection must stay streaming with the LOD 0 meshes; raising
		// streamLODLevel to 1 and streaming on must bring in the high meshes.
		scene.Stream(40);
		Assert.Equal(CollectionManager.CACollection.State.streaming, scene.collection.state);
		Assert.Equal("atrium_lo", Mesh(scene, "Atrium"));

		CollectionManager.use.streamLODLevel = 1;
		scene.Stream();
		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
		Assert.Equal("atrium_hi", Mesh(scene, "Atrium"));
	}

	[Fact]
	public void ABundleWithANegativeLevelIsSkipped()
	{
		Scene scene = Heart("", Folder("heart.xml", Data, "heart.lod0", Lod0, "heart.lod1", Lod1), 1);
		// Bundle 0 gets level -1; the collection must still reach ready with the LOD 1 meshes.
		scene.collection.meta.lodAssetBundles[0].lodLevel = -1;
		scene.Stream();

		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
		Assert.Equal("atrium_hi", Mesh(scene, "Atrium"));
	}

	[Theory]
	[InlineData(ProductManager.Product.Collections, "dino", "allasaurus\nPicked\ndino 2", "Picked")]
	[InlineData(ProductManager.Product.Collections, "gear", "gear\nBig 2\nSmall 0.5", "Big")]
	[InlineData(ProductManager.Product.FullBody, "body", "body\nSkin 2\nBones", "Bones")]
	[InlineData(ProductManager.Product.Collections, "alternator", "Spare\nHousing\nalternator", "Housing")]
	public void TheRootObjectIsChosenByTheLoadRules(ProductManager.Product product, string collection, string assets, string root)
	{
		// Each row gives the product, the collection, the bundle's asset lines and the expected
		// root; in no row is it the asset named after the collection, and the data file has no
		// entries.
		Scene scene = new Scene("", Folder(collection + ".xml", "<CollectionDataFile/>", collection + ".lod0", "UnityFS\n" + assets), 0);
		ProductManager.use.product = product;
		scene.AddCollection(collection, collection + ".xml", new[] { collection + ".lod0" });
		scene.Stream();

		Assert.Equal(CollectionManager.CACollection.State.ready, scene.collection.state);
		Assert.Equal(root, scene.collectionRoot.GetChild(0).name);
	}

	[Theory]
	[InlineData("no data file", "WWW Error")]
	[InlineData("no bundle", "problem with the asset bundle byte array")]
	[InlineData("keyphrase", "problem with the asset bundle byte array")]
	public void FailuresMarkTheCollectionFailed(string fault, string feedback)
	{
		string local = fault == "no data file" ? Folder() : Folder("heart.xml", Data, "heart.lod0", fault == "no bundle" ? "not a bundle" : Lod0);
		// The web URL names a subfolder that is never created, so nothing can be fetched from it.
		Scene scene = Heart(new Uri(Path.Combine(local, "web")).AbsoluteUri, local, 0);
		if (fault == "keyphrase")
		{
			// With a keyphrase set, the same Lod0 text that streams in other tests must fail with
			// the byte array message.
			ProductManager.use.assetKeyphrase = "secret";
		}
		scene.Stream();

		Assert.Equal(CollectionManager.CACollection.State.failed, scene.collection.state);
		Assert.Contains(feedback, scene.Feedback());
	}
}
