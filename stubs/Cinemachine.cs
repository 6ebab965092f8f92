// Stand-in for the Cinemachine package: a free-look camera with three orbits and three rigs, each
// rig with its noise settings; nothing is rendered.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
    }

    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineFreeLook : MonoBehaviour
    {
        CinemachineVirtualCamera[] rigs;

        public Transform LookAt;
        public Transform Follow;
        public Orbit[] m_Orbits = new Orbit[3];

        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }

        void Awake()
        {
            rigs = new[] { "TopRig", "MiddleRig", "BottomRig" }.Select(rigName =>
            {
                GameObject rig = new GameObject(rigName);
                rig.transform.SetParent(transform);
                rig.AddComponent<CinemachineBasicMultiChannelPerlin>();
                return rig.AddComponent<CinemachineVirtualCamera>();
            }).ToArray();
        }

        /// <summary>
        /// An index outside 0 to 2 throws here, where Cinemachine's GetRig returns null.
        /// </summary>
        public CinemachineVirtualCamera GetRig(int i)
        {
            return rigs[i];
        }
    }
}
