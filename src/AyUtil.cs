/*
 * Collects static helpers for time and screen formatting, colour darkening, coroutine scheduling
 * and request signing. The coroutine and networking helpers all run on one hidden MonoBehaviour
 * that is created on first use and kept across scene loads, so static code can start coroutines
 * without a component of its own.
 */
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public static class AyUtil
{
    private static MonoBehaviour _dummyBehaviour = null;

    public class DummyBehaviour : MonoBehaviour { }

    /// <summary>
    /// Integer division gives whole minutes, and seconds are zero-padded: 125 becomes "2:05".
    /// </summary>
    public static string FormatString_SecondsToMinutes(int numOfSeconds)
    {
        var seconds = numOfSeconds % 60;

        var timeStr = seconds < 10 ? ("0" + seconds) : seconds.ToString();

        return Mathf.FloorToInt(numOfSeconds / 60) + ":" + timeStr;
    }

    /// <summary>
    /// Scales the longer side to 1 and the shorter side to their ratio, so a 1920 by 1080 screen
    /// gives (1, 0.5625). In LandscapeLeft with a screen taller than it is wide, the two values are
    /// swapped.
    /// </summary>
    public static Vector2 BuildPercentageScreenDimension()
    {
        //NOTE - can't bake width computation because user can rotate device
        var dims = new Vector2();
        if (Screen.width > Screen.height)
        {
            dims.x = 1.0f;
            dims.y = (float)Screen.height / Screen.width;
        }
        else
        {
            dims.x = (float)Screen.width / Screen.height;
            dims.y = 1.0f;
        }

        //some platforms don't standardize orientation of dims
        if (Screen.orientation == ScreenOrientation.LandscapeLeft && Screen.height > Screen.width)
        {
            float temp = dims.x;
            dims.x = dims.y;
            dims.y = temp;
        }

        return dims;
    }

    /// <summary>
    /// Halves red, green and blue in place; alpha is unchanged.
    /// </summary>
    public static void HalfColor(ref Color theColor)
    {
        theColor.r *= 0.5f;
        theColor.g *= 0.5f;
        theColor.b *= 0.5f;
    }

    #region coroutines

    /// <summary>
    /// Created lazily and marked DontDestroyOnLoad; Unity's null check makes it be recreated if the
    /// object has been destroyed.
    /// </summary>
    private static MonoBehaviour dummyBehaviour
    {
        get
        {
            if( _dummyBehaviour == null )
            {
                GameObject aGameObject = new GameObject("AyUtil.DummyBehaviour");
                _dummyBehaviour = aGameObject.AddComponent<DummyBehaviour>();
                MonoBehaviour.DontDestroyOnLoad(aGameObject);
            }

            return _dummyBehaviour;
        }
    }

    public static void StartCoroutine(IEnumerator coroutine)
    {
        dummyBehaviour.StartCoroutine(coroutine);
    }

    public static void CallLater(float delay, Action callback)
    {
        dummyBehaviour.StartCoroutine( DelayCallback(delay, callback) );
    }
    /// <summary>
    /// The argument is captured when CallLater is called, not when the callback runs.
    /// </summary>
    public static void CallLater<TArg>(float delay, Action<TArg> callback, TArg arguement )
    {
        Action curry = () => callback(arguement);
        dummyBehaviour.StartCoroutine(DelayCallback(delay, curry));
    }

    /// <summary>
    /// Runs the callback on the next frame.
    /// </summary>
    public static void CallNext(Action callback)
    {
        dummyBehaviour.StartCoroutine( NextCallback(callback) );
    }

    private static IEnumerator DelayCallback(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }

    private static IEnumerator NextCallback(Action callback)
    {
        yield return null;
        callback();
    }
    #endregion

    #region networking
    public static void SendWWW( WWW www, Action<WWW> callback=null )
    {
        dummyBehaviour.StartCoroutine( SendWWW_Coroutine(www, callback) );
    }

    /// <summary>
    /// Yielding the WWW suspends the coroutine until the request finishes; the callback receives it
    /// whether or not the request failed.
    /// </summary>
    private static IEnumerator SendWWW_Coroutine(WWW www, Action<WWW> callback)
    {
        yield return www;

        if (callback != null)
        {
            callback(www);
        }
    }
    #endregion

    #region signing requests - mostly for payment
    /// <summary>
    /// userdata is inserted unquoted, so it must already be JSON. The payload is Base64 encoded and
    /// URL-adjusted, an HMAC-SHA256 keyed by secret is computed over that encoded text, and the
    /// result is "signature.payload".
    /// </summary>
    public static string GenerateSignedRequest(string userid, string userdata, string vendor, string secret)
    {
        var requestValue = string.Format(@"{{
            ""user_id"": ""{0}"",
            ""user"": {1},
            ""algorithm"": ""HMAC-SHA256"",
            ""vendor"": ""{2}""
        }}", userid, userdata, vendor
        );
        var encodedRequestValue = Base64UrlEncode(System.Convert.ToBase64String(Encoding.UTF8.GetBytes(requestValue)));

        var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
        var encodedSecret = System.Convert.ToBase64String( hmac.ComputeHash(Encoding.UTF8.GetBytes(encodedRequestValue)) );
        var applicationEncodedSecret = Base64UrlEncode(encodedSecret);

        var signedRequest = applicationEncodedSecret + "." + encodedRequestValue;

        return signedRequest;
    }

    /// <summary>
    /// Trailing '=' padding is kept, and empty or null input throws.
    /// </summary>
    private static string Base64UrlEncode(string encodedValue)
    {
        if (string.IsNullOrEmpty(encodedValue))
        {
            throw new Exception("Cannot encode empty string");
        }

        // 'ML/3/ZdqhbOt42p9+NTMqdQ==' => '+' and '/' needs to be replaced to make URL friendly
        encodedValue = encodedValue.Replace('+', '-').Replace('/', '_').Trim();

        return encodedValue;
    }
    #endregion

}
