using Mirror;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cyvavik.Game.CubeDino
{
    public class NetworkManager : Mirror.NetworkManager
    {
        /// <summary>
        /// Loads the scene beside the open ones, spawns its networked objects and calls back once
        /// they have started.
        /// </summary>
        public void LoadSubScene(string scene, Action<Scene, NetworkLevel> onLoaded)
        {
            StartCoroutine(Load());

            IEnumerator Load()
            {
                Scene loaded = SceneManager.LoadScene(scene, new LoadSceneParameters(LoadSceneMode.Additive));
                foreach (GameObject root in loaded.GetRootGameObjects().Where(o => o.GetComponent<NetworkIdentity>()))
                {
                    NetworkServer.Spawn(root);
                }

                // The engine finishes a load in the next frame.
                yield return null;
                NetworkLevel level = loaded.GetRootGameObjects().Select(o => o.GetComponent<NetworkLevel>()).First(l => l);
                onLoaded(loaded, level);
            }
        }

        public void UnloadSubScene(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects().Where(o => o.GetComponent<NetworkIdentity>()))
            {
                NetworkServer.Destroy(root);
            }
            SceneManager.UnloadSceneAsync(scene);
        }
    }
}
