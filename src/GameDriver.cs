/*
 * Loads game logic assemblies from raw bytes and hands control to them by adding their types as
 * components or calling their static methods through reflection. Copies in persistent storage take
 * priority over ones bundled under Resources. Awake loads and caches the assemblies, and
 * AddFirstRun and GameUpdateJustEnded reuse the cached main assembly. On Android, Start keeps the
 * activity's decor view, focus gains use it to request immersive full screen, and OnDestroy
 * releases it.
 */
using UnityEngine;
using System.Reflection;
using System.IO;
using System;

/// <summary>
/// Hooker类, 完成从热更文件加载后被调用部分.
/// </summary>
public class GameDriver : MonoBehaviour
{
    //此flag用于使沉浸模式保持启用（**直到用户向后导航*）
    private const int SYSTEM_UI_FLAG_IMMERSIVE_STICKY = 4096;
    //此flag会导致导航栏隐藏，并能防止操作系统在应用显示时显示它们
    private const int SYSTEM_UI_FLAG_HIDE_NAVIGATION = 2;
    // This flag implements true... immersive mode. 
    //Only use it in conjunction with the other flags. 
    //When this flag is NOT present (and the app uses the other SYSTEM_UI_FLAGs), 
    //it is considered non-immersive, 
    //and the system will add flags to the activity layout for the reserved screen decorations.
    private const int SYSTEM_UI_FLAG_FULLSCREEN = 4;

    /// <summary>
    /// 主逻辑程序集.
    /// </summary>
    static Assembly s_mainAssembly;

    /// <summary>
    /// 界面热更逻辑程序集.
    /// </summary>
    static Assembly s_miscAssembly;

    /// <summary>
    /// GameObject cache.
    /// </summary>
    GameObject m_gameObject;

    /// <summary>
    /// Java reference to the window's decor view, set in Start and disposed in OnDestroy. It stays
    /// null off Android or when a lookup fails, and immersive mode then does nothing.
    /// </summary>
    AndroidJavaObject m_decorView;

    static string s_assetBundleInResourceDir = "0/";

    /// <summary>
    /// Returns the assembly built from fileName's bytes, or null when neither persistent storage
    /// nor Resources holds a copy.
    /// </summary>
    static Assembly LoadAssembly(string fileName)
    {
        byte[] fileData = null;
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        if ( File.Exists(filePath) )
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read) )
            {
                if ( fs != null )
                {
                    int fileSize = (int)fs.Length;
                    fileData = new byte[fileSize];
                    fs.Read(fileData, 0, fileSize);
                    return Assembly.Load(fileData);
                }
                return null;
            }    
        }
        else
        {
            // Resources.Load takes paths without extensions, so everything after the last dot is
            // dropped: "name.bytes" becomes "0/name".
            string resPath = string.Format("{0}{1}", s_assetBundleInResourceDir, fileName);
            resPath = resPath.Substring(0, resPath.LastIndexOf('.') );
            TextAsset ta = Resources.Load<TextAsset>(resPath);
            if ( ta != null )
            {
                return Assembly.Load(ta.bytes);
            }
            return null;
        }
    }

	/// <summary>
    /// 取得主逻辑程序集. 此函数应该只在Awake中被调用一次.
    /// </summary>
    /// <returns></returns>
    static Assembly GetMainAssembly()
    {
        // Loading happens once, but if the main assembly came back null, the next call repeats all
        // five loads.
        if ( s_mainAssembly == null )
        {
            // These three assemblies are loaded before the main and misc ones, and their return
            // values are discarded.
            LoadAssembly("930l40517.bytes");

            LoadAssembly("-3263s8175.bytes");
            
            LoadAssembly("-51l253635.bytes");

            s_mainAssembly = LoadAssembly("530o2l717.bytes");

            s_miscAssembly = LoadAssembly("1038o72042.bytes");
        }
        return s_mainAssembly;
    }

    void Awake()
    {
        m_gameObject = this.gameObject;

        // 加载程序集引用.
        Assembly mainAssembly = GetMainAssembly();
        if ( mainAssembly != null )
        {
            // If the main assembly or the GameEngine type is missing, no logic component is added
            // and nothing is reported.
            Type type = mainAssembly.GetType("GameEngine");
            if ( type != null )
            {
                m_gameObject.AddComponent(type);
            }
        }        
    }

    void Start()
    {
        if(Application.platform == RuntimePlatform.Android)  
        {
            // Walks UnityPlayer.currentActivity, getWindow and getDecorView, disposing each
            // intermediate Java reference once used but keeping the decor view.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
            if(jc != null)
            {
                AndroidJavaObject curAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if(curAct != null)
                {
                    AndroidJavaObject win = curAct.Call<AndroidJavaObject>("getWindow");
					if(win != null)
					{
						m_decorView = win.Call<AndroidJavaObject>("getDecorView");
						win.Dispose();
					}
					curAct.Dispose();
                }
                jc.Dispose();
            }
        }
    }

    void OnDestroy()
    {
        if ( Application.platform == RuntimePlatform.Android && m_decorView != null )
        {
			m_decorView.Dispose();
        }
    }

    // 此函数调用实现全屏幕化/沉浸风格.
    void OnApplicationFocus(bool focusStatus)
    {  
        if(Application.platform == RuntimePlatform.Android)  
        {  
            // Immersive mode is requested again each time the app regains focus; losing focus does
            // nothing.
            if(focusStatus == true)
            {
                TurnImmersiveModeOn(); 
            }
        }
    }

    void TurnImmersiveModeOn()  
    {
        if(Application.platform == RuntimePlatform.Android && m_decorView != null )
        {
            // Android lets only its UI thread change a view, so the call is posted to it.
            m_decorView.Call<bool>("post", new AndroidJavaRunnable(() => {
            try{  
                // The flags combine to 4096 | 2 | 4 = 4102: sticky immersive, hidden navigation
                // bar, full screen.
                m_decorView.Call("setSystemUiVisibility",(SYSTEM_UI_FLAG_IMMERSIVE_STICKY | SYSTEM_UI_FLAG_HIDE_NAVIGATION | SYSTEM_UI_FLAG_FULLSCREEN)); 
            }catch (System.Exception e)  {  
                Debug.LogError("TurnImmersiveModeOn Failed, The reason is: " + e.Message);  
            }  
            }));
        }
    }

    /// <summary>
    /// 资源更新检查完成, 添加.
    /// </summary>
    public void GameUpdateJustEnded()
    {
        // Uses the cached main assembly without loading it, so nothing happens if Awake never
        // loaded it.
        if ( s_mainAssembly != null )
        {
            Type type = s_mainAssembly.GetType("AssetUpdate");
            if ( type != null )
            {
                m_gameObject.AddComponent(type);
            }
        }
    }

    public static void AddFirstRun(GameObject go, Callback<float> callback)
    {
        if ( go == null ) { return; }
        // Setup runs in a fixed order: the server addresses go to Global.SetServerIP, then
        // Misc.MiscManager.Init runs, then FirstRun is added and configured.
        Assembly mainAssembly = GetMainAssembly();
        if ( mainAssembly != null )
        {
            Type globalType = s_mainAssembly.GetType("Global");
            if ( globalType != null )
            {
                MethodInfo setServerIP = globalType.GetMethod("SetServerIP");
                if ( setServerIP != null )
                {
                    // SetServerIP is invoked as a static method with the resource and auth server
                    // addresses from CheckGameUpdate.
                    setServerIP.Invoke(null, new object[] {CheckGameUpdate.RESOURCE_SERVER, CheckGameUpdate.AUTH_SERVER});
                }
            }
        }

        if ( s_miscAssembly != null )
        {
            Type type = s_miscAssembly.GetType("Misc.MiscManager");
            if ( type != null ) 
            {
                MethodInfo init = type.GetMethod("Init");
                if ( init != null )
                {
                    init.Invoke(null, null);
                }
            }
        }

        if ( mainAssembly != null )
        { 
            Type type = mainAssembly.GetType("FirstRun");
            if ( type != null )
            {

                UnityEngine.Object component = go.AddComponent(type);
                // InitConfig is matched by its single Callback<float> parameter and invoked on the
                // new component, passing the caller's callback through.
                MethodInfo initConfig = type.GetMethod("InitConfig", new Type[] {typeof(Callback<float>)});
                if ( initConfig != null )
                {
                    initConfig.Invoke(component, new object[] {callback});
                }
            }
        }
    }
}
