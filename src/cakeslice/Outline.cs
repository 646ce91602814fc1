/*
 * Implements a per-renderer outline marker plus a pulsing animation for the outline effect. While
 * an Outline is enabled, it is registered with the OutlineEffect on each enabled camera, and it is
 * removed again on disable. It exposes its Renderer, colour index and stored layer and material
 * fields for the effect. OutlineAnimation must sit on the same object as an OutlineEffect; each
 * frame it fades that effect's first line colour in and out and pushes the change to the effect's
 * materials.
 */
using System.Linq;

namespace cakeslice
{
    /// <summary>
    /// Registration also runs in the editor. RequireComponent guarantees that Awake finds a
    /// Renderer.
    /// </summary>
    [UnityEngine.ExecuteInEditMode]
    [UnityEngine.RequireComponent(typeof(UnityEngine.Renderer))]
    public class Outline : UnityEngine.MonoBehaviour
    {
        public int color;
        public bool eraseRenderer;

        [UnityEngine.HideInInspector]
        public int originalLayer;
        [UnityEngine.HideInInspector]
        public UnityEngine.Material[] originalMaterials;

        public UnityEngine.Renderer Renderer { get; private set; }

        void Awake()
        {
            Renderer = GetComponent<UnityEngine.Renderer>();
        }

        void OnEnable()
        {
            // Register this Outline to all Cameras that have an Outline Effect Component
            var cameras = UnityEngine.Camera.allCameras.AsEnumerable()
                .Select(c => c.GetComponent<OutlineEffect>()).Where(e => e != null);
            foreach (var cam in cameras)
            {
                cam.AddOutline(this);
            }
        }

        void OnDisable()
        {
            // Unregister this Outline from all Cameras that have an Outline Effect Component
            var cameras = UnityEngine.Camera.allCameras.AsEnumerable()
                .Select(c => c.GetComponent<OutlineEffect>()).Where(e => e != null);
            foreach (var cam in cameras)
            {
                cam.RemoveOutline(this);
            }
        }
    }

    public class OutlineAnimation : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Starts false, so the alpha first fades out.
        /// </summary>
        bool pingPong = false;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            var color = GetComponent<OutlineEffect>().lineColor0;
            if (pingPong)
            {
                // Alpha changes by one per second. At 60 fps each step is about 0.0167, so a full
                // fade takes about one second.
                color.a += UnityEngine.Time.deltaTime;
                if (color.a >= 1)
                {
                    pingPong = false;
                }
            }
            else
            {
                color.a -= UnityEngine.Time.deltaTime;
                if (color.a <= 0)
                {
                    pingPong = true;
                }
            }
            // Clamping removes the overshoot from the last step before the direction flips.
            color.a = UnityEngine.Mathf.Clamp01(color.a);
            GetComponent<OutlineEffect>().lineColor0 = color;
            GetComponent<OutlineEffect>().UpdateMaterialsPublicProperties();
        }
    }
}
