using UnityEngine;
#if UNITY_IPHONE
#endif

public static class BelvaviaUtil
{
    const int UNSETTIMEZONE = 9999;

	static string _version = null;
	static string _locale = null;

    public static Vector3 NIRVANA = new Vector3(10000,10000,10000);

    static string BelvaviaUtil_getBundleVersion()
    {
        return Config.bundleVersion;
    }

    static int BelvaviaUtil_getTimeZoneOffset()
    {
        return -8;
    }

    static string BelvaviaUtil_getLocale()
    {
        return "en";

    }
	
	static void BelvaviaUtil_clearBadge()
	{
	}
	
    static bool BelvaviaUtil_hasAppInstalled(string app)
    {
        return true;
    }

    public static void clearBadge()
    {
        BelvaviaUtil_clearBadge();
    }

    public static bool hasAppInstalled(string app)
    {
        return BelvaviaUtil_hasAppInstalled(app);
    }
	
	public static string getVersion()
	{
		if( _version == null )
		{
            _version = BelvaviaUtil_getBundleVersion();
		}
		return _version;
    }

    public static string TimeZoneOffset()
    {
        return (System.DateTime.Now).ToString("%zzz");
    }

    public static string Locale()
    {
        if (_locale == null)
        {
            _locale = BelvaviaUtil_getLocale();
        }

        return _locale;
    }

    public static Rect GetCameraRect()
    {
        float acheivedAspectRatio = 512.0f / 768.0f;
        float aspectRatio = (float)Screen.width / (float)Screen.height;

        if (aspectRatio > acheivedAspectRatio)
        {
            // Too wide
            int width = (int)(Screen.height * acheivedAspectRatio);

            float x_ = (float)width / (float)Screen.width;
            float y_ = 1.0f;

            float x = 0.5f * (1.0f - x_);
            float y = 0.5f * (1.0f - y_);

            return new Rect(x, y, x_, y_);
        }
        else if (aspectRatio < acheivedAspectRatio)
        {
            // Too tall
            int height = (int)(Screen.width * 1.5f);
            float x_ = 1.0f;
            float y_ = (float)height / (float)Screen.height;

            float x = 0.5f * (1.0f - x_);
            float y = 0.5f * (1.0f - y_);

            return new Rect(x, y, x_, y_);
        }

        return Camera.main.rect;
    }

    public static string FormatMessage(string message, int breakOn = 30)
    {
        if (string.IsNullOrEmpty(message))
        {
            return string.Empty;
        }

        string[] words = message.Replace("\n", " ").Split(' ');
        message = string.Empty;
        foreach( string word in words )
        {
            if (message.Length > 0 && message.Length - message.LastIndexOf("\n") + word.Length >= breakOn)
            {
                message += "\n";
            }

            message += (message.Length > 0 && !message.EndsWith("\n") ? " " : string.Empty) + word;
        }

        return message;
    }

    public static void EmailOrKikPrompt(string message,
        string title = null, Request request = null, Callback callback = null,
        bool hasEmailButton = true, string subject = "", string body = "")
    {
        MenuManager.MessageCallback kikCallback = () =>
        {
            if (request != null)
            {
                JSONClient.SendRequest(request, new Callback((res, data) =>
                {
                    if (data.Has("error"))
                    {
                        MenuManager.Ins.ShowMessage(data["error"].Get<string>("message"),
                            true, null,
                            "Okay", null,
                            string.Empty, null,
                            string.Empty, string.Empty);
                    }
                }), false);
            }

            MenuManager.Ins.CloseMessage();
        };

        MenuManager.MessageCallback emailCallback = () =>
        {
            if (request != null)
            {
                JSONClient.SendRequest(request, new Callback((res, data) =>
                {
                    if (data.Has("error"))
                    {
                        MenuManager.Ins.ShowMessage(data["error"].Get<string>("message"),
                            true, null,
                            "Okay", null,
                            string.Empty, null,
                            string.Empty, string.Empty);
                    }
                    else
                    {
                        Application.OpenURL("mailto:?subject=" + EscapeString(subject) + "&body=" + EscapeString(body));
                        
                        if (callback != null)
                        {
                            callback(res, data);
                        }
                    }
                }), false);
            }
            else
            {
                Application.OpenURL("mailto:?subject=" + EscapeString(subject) + "&body=" + EscapeString(body));
            }

            MenuManager.Ins.CloseMessage();
        };

        MenuManager.Ins.ShowMessage(message,
            true, MenuManager.Ins.CloseMessage,
            "KIK IT", kikCallback,
            hasEmailButton ? "E-MAIL" : string.Empty, emailCallback,
            string.Empty, string.Empty);
    }

    static string EscapeString(string source)
    {
        return System.Uri.EscapeDataString(source);
    }
}
