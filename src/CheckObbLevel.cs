/*
 * Waits for the Android expansion (OBB) file before loading scene index 1. Start sends a JSON
 * platform config to the current Unity activity; when the Login alpha tween finishes,
 * CheckDownLoad looks up the expansion path and either starts a fetch or loads the next scene at
 * once. Update polls each frame for the main OBB and loads the scene when it appears, then
 * disables itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class CheckObbLevel : MonoBehaviour{
	
	private string m_expansionFilePath;
	private TweenAlpha m_tw_alpha;
	
	void Awake()
	{
		Transform tf = this.transform.FindChild("Group");
		m_tw_alpha = tf.FindChild("Login").GetComponent<TweenAlpha>();
		EventDelegate.Add(m_tw_alpha.onFinished, CheckDownLoad);
	}
	
	void Start () 
	{
		KNplatformInit();
	}
	
	/// <summary>
	/// The JSON config goes as a string to a Java method on the current Android activity, so this
	/// call needs an Android player.
	/// </summary>
	void KNplatformInit()
	{
		AndroidJNIHelper.debug = true;
		SimpleJSON.JSONNode node = new SimpleJSON.JSONClass();
		node["region"] =  "us";
		node["servertype"] =  "production";          /*  Developer, sandbox, production.               */
		node["appid"] =  "YOUR_APP_ID";
		node["appkey"] =  "YOUR_APP_KEY";
		
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("kick9_unity3d_init_method",node.ToString());
	}
	
	/// <summary>
	/// Polls while a fetch runs; disabling the component stops Update, so the scene loads only
	/// once.
	/// </summary>
	void Update () 
	{
		if(!string.IsNullOrEmpty(GooglePlayDownloader.GetMainOBBPath(m_expansionFilePath))){
			LoadNextScene();
			enabled = false;
		}
	}
	
	void CheckDownLoad()
	{
		m_expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
		if(string.IsNullOrEmpty(GooglePlayDownloader.GetMainOBBPath(m_expansionFilePath)))
		{	
			GooglePlayDownloader.FetchOBB();
		}else{
			// The OBB file is already present, so the next scene loads right away, and only once.
			LoadNextScene();
			enabled = false;
		}
	}
	
	void LoadNextScene()
	{
		SceneManager.LoadScene(1);
	}
	
}
