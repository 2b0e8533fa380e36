/*
 * Loads scenes by build index: 0, 9, or the active scene again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MazeStateLoader : MonoBehaviour
{
    public void ReturnRoom0()
   {
       SceneManager.LoadSceneAsync(0);
   }

   public void Win()
   {
       SceneManager.LoadSceneAsync(9);
   }

    public void ReloadSameLevel()
   {
      int currentScene = SceneManager.GetActiveScene().buildIndex;
      // Unlike the other two loads, this one is synchronous.
      SceneManager.LoadScene (currentScene);
   }
}
