// Stand-ins for the outside services the scripts call: ads (UnityEngine.Advertisements), the store
// (UnityEngine.Purchasing), the Facebook SDK (Facebook.Unity) and the native share sheet
// (VoxelBusters.NativePlugins, VoxelBusters.Utility). None of them reaches a network: each logs
// what it was asked to do and answers as below. The store answers unpaid and restores nothing.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    /// <summary>Always ready; an ad "shown" ends on the next frame as Result (Finished unless a test
    /// sets another).</summary>
    public static class Advertisement
    {
        public static ShowResult Result = ShowResult.Finished;
        public static bool IsReady() => true;
        public static bool IsReady(string placementId) => true;
        public static void Show(ShowOptions options) => Show("video", options);

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad shown: " + placementId);
            Engine.Later(() => options.resultCallback?.Invoke(Result));
        }
    }
}

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class IAPButton : MonoBehaviour
    {
        public class IAPButtonStoreManager
        {
            public static IAPButtonStoreManager Instance { get; } = new IAPButtonStoreManager();
            public ExtensionProvider ExtensionProvider { get; } = new ExtensionProvider();
        }
    }

    public class ExtensionProvider
    {
        public T GetExtension<T>() where T : class => new UnpaidStore() as T;
    }

    /// <summary>Nothing was ever bought here: restoring finds nothing and reports false.</summary>
    internal class UnpaidStore : IAppleExtensions
    {
        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("Store: nothing to restore");
            callback(false);
        }
    }
}

namespace Facebook.Unity
{
    public static class FB
    {
        /// <summary>Settable by the host, to start a run with the SDK not yet initialized.</summary>
        public static bool IsInitialized { get; set; }

        public static void Init(Action onInitComplete, Action<bool> onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Debug.Log("Facebook: app activated");
    }
}

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult { CLOSED }

    public class ShareSheet
    {
        public string Text;
        public bool ScreenShot { get; private set; }
        public void AttachScreenShot() => ScreenShot = true;
    }

    public static class NPBinding
    {
        public static NativeUI UI { get; } = new NativeUI();
        public static NativeSharing Sharing { get; } = new NativeSharing();
    }

    public class NativeUI
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class NativeSharing
    {
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Debug.Log("Share sheet: " + sheet.Text + (sheet.ScreenShot ? " (with screenshot)" : ""));
            onCompletion(eShareResult.CLOSED);
        }
    }
}

namespace VoxelBusters.Utility
{
    public static class MonoBehaviourExtensions
    {
        /// <summary>Nothing pauses the engine here, so there is nothing to resume.</summary>
        public static void ResumeUnity(this MonoBehaviour behaviour) { }
    }
}
