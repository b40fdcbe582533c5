// Stand-in for Unity's UI, TextMeshPro, Addressables, UnityWebRequest and the UnityAsync awaiters.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
        public Sprite sprite;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] string inputText = "";
        public TMP_Text textComponent;
        public int characterLimit;
        public bool interactable = true;

        /// <summary>As in TextMeshPro, the text component shows the typed text plus one zero-width marker character.</summary>
        public string text
        {
            get => inputText;
            set { inputText = value; textComponent.text = value + "\u200B"; }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base($"Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown. No Location found for Key={key}") { }
    }

    public static class Addressables
    {
        static readonly Dictionary<string, Object> catalog = new Dictionary<string, Object>();

        /// <summary>Stand-in for the build's catalog: the host registers each asset under its address.</summary>
        public static void Register(string address, Object asset) => catalog[address] = asset;

        /// <summary>
        /// Only a string key that is in the catalog is found. Unity also accepts other kinds of
        /// key, such as labels.
        /// </summary>
        public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new ResourceManagement.AsyncOperations.AsyncOperationHandle<T>(
                key is string address && catalog.TryGetValue(address, out var asset) && asset is T found
                    ? Task.FromResult(found)
                    : Task.FromException<T>(new InvalidKeyException(key)));
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public string AssetGUID => m_AssetGUID;
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
        public ResourceManagement.AsyncOperations.AsyncOperationHandle<TObject> LoadAssetAsync() => Addressables.LoadAssetAsync<TObject>(AssetGUID);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(Task<TObject> task) { Task = task; }
        public Task<TObject> Task { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance { }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
        readonly Task task;
        internal AsyncOperation(Task task) { this.task = task; }
        public bool isDone => task.IsCompleted;
        public TaskAwaiter GetAwaiter() => task.GetAwaiter();
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(Task task) : base(task) { }
    }

    /// <summary>Posts for real through HttpClient.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        string url;
        WWWForm form;

        /// <summary>
        /// Stays 0 until a response arrives and then jumps to 1, and it stays 0 after a connection
        /// error. Unity's value rises during the upload.
        /// </summary>
        public float uploadProgress { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm form) =>
            new UnityWebRequest { url = uri.Contains("://") ? uri : "http://" + uri, form = form };

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Send());

        async Task Send()
        {
            try
            {
                using var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                uploadProgress = 1;
                responseCode = (long)response.StatusCode;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        /// <summary>
        /// Does nothing, whereas Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityAsync
{
    using UnityEngine;

    public static class Await
    {
        /// <summary>Resumes after the LateUpdate calls of the current (or, between frames, the next) frame.</summary>
        public static FrameAwaitable NextLateUpdate() => new FrameAwaitable(Engine.lateUpdateWaiters, null);

        /// <summary>Resumes in the first frame, after Update, in which the condition holds.</summary>
        public static FrameAwaitable Until(Func<bool> condition) => new FrameAwaitable(Engine.untilWaiters, condition);
    }

    public readonly struct FrameAwaitable : INotifyCompletion
    {
        readonly List<(Func<bool> condition, Action continuation)> waiters;
        readonly Func<bool> condition;

        internal FrameAwaitable(List<(Func<bool>, Action)> waiters, Func<bool> condition)
        {
            this.waiters = waiters;
            this.condition = condition;
        }

        public FrameAwaitable GetAwaiter() => this;
        public bool IsCompleted => condition != null && condition();
        public void OnCompleted(Action continuation) => waiters.Add((condition, continuation));
        public void GetResult() { }
    }
}
