// Stand-in for HDRP volumes and light data (Unity HDRP): VolumeProfile.TryGet over its components, depth of field mode, shadow render requests.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public T value;
        public VolumeParameter(T value = default) { this.value = value; }
        public static implicit operator T(VolumeParameter<T> p) => p.value;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum DepthOfFieldMode { Off, UsePhysicalCamera, Manual }

    public class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> focusMode = new VolumeParameter<DepthOfFieldMode>(DepthOfFieldMode.Off);
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        // How many times a shadow map render was requested.
        [NonSerialized] public int shadowMapRenderRequests;
        public void RequestShadowMapRendering() => shadowMapRenderRequests++;
    }
}

namespace UnityEngine.Experimental.GlobalIllumination
{
    // Marker so `using UnityEngine.Experimental.GlobalIllumination;` compiles; nothing from it is used.
    internal static class GlobalIlluminationNamespace { }
}
