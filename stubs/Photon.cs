// Small working replacement for Photon PUN: this one process is every client, so an RPC runs the
// [PunRPC] method at once on the components of the PhotonView's object.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All
    }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component c in gameObject.components.ToArray())
            {
                MethodInfo m = Engine.Method(c, methodName);
                if (m != null && m.IsDefined(typeof(PunRPC), true))
                    m.Invoke(c, parameters);
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }
}
