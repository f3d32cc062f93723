/*
 * Shows the start scene for five seconds through a coroutine, then replaces it with the LoginPage
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class StartPage : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(LoadLoginPageAfterDelay());
    }

    IEnumerator LoadLoginPageAfterDelay()
    {
        yield return new WaitForSeconds(5f);
        SceneManager.LoadScene("LoginPage");
    }
}
