/*
 * Interface for reading and replacing an implementer's data as untyped objects.
 */
using UnityEngine;

namespace Cyvavik.Game.CubeDino
{
    public interface IData
    {
        public object GetData();

        public void SetData(object data);
        
    }
}
