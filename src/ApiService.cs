/*
 * Runs HTTP requests as coroutines on a single persistent MonoBehaviour and reports each outcome
 * as text through a success or an error callback. Instance creates the host object on first use in
 * play mode, and Awake destroys any later duplicate, so one instance survives scene loads. Get,
 * Post, Put and Delete all funnel into SendRequest. SendRequest builds the request, adds a bearer
 * token from TokenManager when asked, waits for completion and then invokes either onSuccess or
 * onError.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Text;

public class ApiService : MonoBehaviour
{
    private static ApiService _instance;
    public static ApiService Instance
    {
        get
        {
            // Only create when requested and we are in play mode
            if (_instance == null && Application.isPlaying)
            {
                GameObject svcGo = new GameObject("ApiService");
                _instance = svcGo.AddComponent<ApiService>();
                DontDestroyOnLoad(svcGo);
            }
            return _instance;
        }
    }

    void Awake()
    {
        // A second ApiService, such as one placed in a scene after Instance already made one,
        // destroys its own GameObject so the first one is kept.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Get(string url, System.Action<string> onSuccess, System.Action<string> onError = null, bool requiresAuth = false)
    {
        StartCoroutine(SendRequest("GET", url, null, onSuccess, onError, requiresAuth));
    }

    public void Post(string url, string body, System.Action<string> onSuccess, System.Action<string> onError = null, bool requiresAuth = false)
    {
        StartCoroutine(SendRequest("POST", url, body, onSuccess, onError, requiresAuth));
    }

    public void Put(string url, string body, System.Action<string> onSuccess, System.Action<string> onError = null, bool requiresAuth = false)
    {
        StartCoroutine(SendRequest("PUT", url, body, onSuccess, onError, requiresAuth));
    }

    public void Delete(string url, System.Action<string> onSuccess, System.Action<string> onError = null, bool requiresAuth = false)
    {
        StartCoroutine(SendRequest("DELETE", url, null, onSuccess, onError, requiresAuth));
    }

    IEnumerator SendRequest(string method, string url, string body, System.Action<string> onSuccess, System.Action<string> onError, bool requiresAuth)
    {
        UnityWebRequest request;

        switch (method)
        {
            case "GET":
                request = UnityWebRequest.Get(url);
                break;
            case "DELETE":
                request = UnityWebRequest.Delete(url);
                // UnityWebRequest.Delete attaches no download handler, so one is added here to let
                // callers read the response body.
                request.downloadHandler = new DownloadHandlerBuffer();
                break;
            default:
                // POST, PUT and any other verb use the generic constructor; a null or empty body
                // sends no upload handler and no Content-Type header.
                request = new UnityWebRequest(url, method);
                request.downloadHandler = new DownloadHandlerBuffer();
                if (!string.IsNullOrEmpty(body))
                {
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
                    request.SetRequestHeader("Content-Type", "application/json");
                }
                break;
        }

        if (requiresAuth)
        {
            string token = TokenManager.GetToken();
            // A missing token is not treated as an error: the request goes out without an
            // Authorization header.
            if (!string.IsNullOrEmpty(token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
            }
        }

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            onSuccess?.Invoke(request.downloadHandler.text);
        }
        else
        {
            string errorMessage = request.error;
            // The error text is the transport error plus, when there is one, the response body
            // after a colon; the transfer screens search this combined string for status codes and
            // a JSON body.
            if (!string.IsNullOrEmpty(request.downloadHandler?.text))
            {
                errorMessage += ": " + request.downloadHandler.text;
            }
            onError?.Invoke(errorMessage);
        }

        // The callbacks have already received the body as a string before the request is released
        // here.
        request.Dispose();
    }
}
