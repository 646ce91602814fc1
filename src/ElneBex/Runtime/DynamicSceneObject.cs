/*
 * Streams one prefab model in and out under this object as its visibility changes. Showing it
 * starts an asynchronous load through XResourceManager, and LoadModelFinish then parents the
 * finished model here and fires OnLoaded. Hiding it cancels the request and, if a model exists,
 * fires OnUnloaded before destroying it. State tracks Unloaded, Loading or Loaded, so repeated
 * shows and hides do not start duplicate loads or destroy twice.
 */
using System;

using UnityEngine;

namespace ElneBex.Runtime
{
    public enum LoadingState
    {
        Unloaded,
        Loading,
        Loaded,
    }

    /// <summary>
    /// 动态加载的场景对象模型
    /// </summary>
    public class DynamicSceneObject : MonoBehaviour
    {
        private string m_AssetName;
        public string AssetName { get { return m_AssetName; } }

        public Action<GameObject> OnLoaded;
        public Action<GameObject> OnUnloaded;

        private int m_HashCode = 0;
        private int m_FrameCount = 0;

        private bool m_Visible = false;
        public bool Visible
        {
            set
            {
                //相同的状态
                if (m_Visible == value) return;

                // The field changes before the trigger runs, so LoadModelFinish sees the latest
                // visibility when it checks it.
                m_Visible = value;
                if (m_Visible) Trigger_OnEnter();
                else Trigger_OnExit();
            }
        }

        private LoadingState m_State = LoadingState.Unloaded;
        public LoadingState State { get { return m_State; } }

        private GameObject m_ModelObj = null;

        private XLoadingRequest m_XLoadingRequest = null;

        public void Initialize(string assetName, bool bLoadImmediately = false)
        {
            m_AssetName = assetName;
            m_State = LoadingState.Unloaded;
            if (bLoadImmediately)
            {
                // Setting the field directly, rather than through Visible, starts the load even if
                // m_Visible was already true.
                m_Visible = true;
                Trigger_OnEnter();
            }
        }

        /// <summary>
        /// Unloads or cancels any model first and hides the object, then drops the name and
        /// callbacks so later loads have no asset and no listeners.
        /// </summary>
        public void Dispose()
        {
            Trigger_OnExit();
            m_Visible = false;
            m_AssetName = null;
            OnLoaded = null;
            OnUnloaded = null;
        }

        private void Trigger_OnEnter()
        {
            //已加载完成
            if (m_State == LoadingState.Loaded) return;

            //正在加载中
            if (m_State == LoadingState.Loading) return;

            //加载模型
            m_State = LoadingState.Loading;
            // While the state is Loading, hiding cancels this request, and with no model yet the
            // state goes straight back to Unloaded.
            m_XLoadingRequest = XResourceManager.Instance.LoadPrefabAsync(m_AssetName, LoadModelFinish);
        }

        private void LoadModelFinish(GameObject asset)
        {
            //已存在旧模型，则销毁
            if (m_ModelObj != null)
            {
                // A model that is still present when a load completes is logged and destroyed, so
                // only one model is kept.
                Debug.LogError(m_AssetName + " m_ModelObj != null.");
                DestroyImmediate(m_ModelObj);
            }

            m_ModelObj = asset;
            m_State = LoadingState.Loaded;

            //对象已销毁或不可见，则卸载
            if (this == null || !m_Visible)
            {
                Trigger_OnExit();
                return;
            }

            var assetTransform = m_ModelObj.transform;
            assetTransform.SetParent(transform);
            assetTransform.localPosition = Vector3.zero;
            assetTransform.localRotation = Quaternion.identity;
            assetTransform.localScale = Vector3.one;

            //激活模型
            m_ModelObj.SetActive(true);

            if (OnLoaded != null)
            {
                OnLoaded(asset);
            }
        }

        private void Trigger_OnExit()
        {
            //未加载
            if (m_State == LoadingState.Unloaded) return;

            // Cancelling happens before the model check, so a hide during Loading drops the
            // pending load.
            XResourceManager.Instance.CancelLoadingRequest(m_XLoadingRequest);

            if (m_ModelObj == null)
            {
                m_State = LoadingState.Unloaded;
                return;
            }

            // This runs while the model still exists, so listeners can read it before it is
            // destroyed.
            if (OnUnloaded != null)
            {
                OnUnloaded(m_ModelObj);
            }

            DestroyImmediate(m_ModelObj);
            m_ModelObj = null;
            m_State = LoadingState.Unloaded;
        }
    }
}
