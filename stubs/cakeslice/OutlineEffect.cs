// Stand-in for the cakeslice Outline Effect plug-in's OutlineEffect: the camera image effect that
// draws the registered outlines. Nothing is rendered here; it keeps the registered outlines and
// the line color the viewer sets.
using System.Collections.Generic;
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
        public Color lineColor0 = new Color(1f, 0f, 0f, 1f);

        private readonly List<Outline> m_Outlines = new List<Outline>();

        public void AddOutline(Outline outline)
        {
            if (!m_Outlines.Contains(outline))
            {
                m_Outlines.Add(outline);
            }
        }

        public void RemoveOutline(Outline outline)
        {
            m_Outlines.Remove(outline);
        }

        /// <summary>
        /// Pushes the colors into the outline materials; there are none to update here.
        /// </summary>
        public void UpdateMaterialsPublicProperties()
        {
        }
    }
}
