/*
 * Serializable data record of an object id plus its position, scale and rotation, each split into
 * one public float field per axis.
 */
using System;

namespace Lorsavo.MagicLens.MLC.OnlineSync
{
    [Serializable]
    public class RemoteTransform
    {
        public int id;
        public float positionX;
        public float positionY;
        public float positionZ;
        public float scaleX;
        public float scaleY;
        public float scaleZ;
        public float rotationX;
        public float rotationY;
        public float rotationZ;
    }
}
