/*
 * Drives the move from menu to play. PrepareMenu locks the player, disables absorption, covers the
 * screen in black, resets the world around a random spawn, moves the player there and fades the
 * black away after a delay. Space or StartGame turns absorption back on, fades the menu out and
 * returns control 0.8 seconds later. _isStarted keeps StartGame from running twice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameManager : MonoBehaviour
{
    public WorldGenerator worldGen;
    public InnominateController player;
    public InnominateVision vision;
    public GameObject menuUI;
    public CanvasGroup blackScreenCG;

    private bool _isStarted;
    public bool IsStarted => _isStarted;

    private void Start() => PrepareMenu();

    private void Update()
    {
        if (!_isStarted && Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
            StartGame();
    }

    public void PrepareMenu()
    {
        _isStarted = false;
        menuUI.SetActive(true);
        player.ToggleControl(false);

        var abs = player.GetComponent<InnominateAbsorption>();
        if (abs != null) abs.enabled = false;

        if (blackScreenCG != null) blackScreenCG.alpha = 1f;

        // The seed comes from the current millisecond, so it is one of only 1000 values, 0 to 999.
        Random.InitState(System.DateTime.Now.Millisecond);
        float x = Random.Range(-36f, 36f);
        float z = Random.Range(-36f, 36f);
        Vector3 startPos = new Vector3(x, 0, z);

        // The world is rebuilt around the spawn point before the player moves there, and vision is
        // told of the jump afterward.
        worldGen.ResetWorldForTeleport(startPos);
        player.TeleportTo(startPos);
        vision.OnTargetTeleport();
        vision.SetMenuCamera(true);

        StartCoroutine(ExecuteMenuFade());
    }

    private IEnumerator ExecuteMenuFade()
    {
        yield return new WaitForSeconds(2.0f);
        if (blackScreenCG != null)
        {
            while (blackScreenCG.alpha > 0)
            {
                // At 0.8 per second a fully black screen takes 1.25 seconds to clear, after the
                // 2-second wait.
                blackScreenCG.alpha -= Time.deltaTime * 0.8f;
                yield return null;
            }
        }
    }

    public void StartGame()
    {
        if (_isStarted) return;
        _isStarted = true;

        var abs = player.GetComponent<InnominateAbsorption>();
        if (abs != null) abs.enabled = true;

        CanvasGroup cg = menuUI.GetComponent<CanvasGroup>();
        if (cg != null) StartCoroutine(FadeUI(cg));
        else menuUI.SetActive(false);

        // The 0.8-second delay outlasts the menu fade, which goes from alpha 1 to 0 in 0.5 seconds
        // at 2 per second.
        Invoke("EnableControls", 0.8f);
        vision.SetMenuCamera(false);
    }

    private void EnableControls() => player.ToggleControl(true);

    private IEnumerator FadeUI(CanvasGroup cg)
    {
        while (cg.alpha > 0)
        {
            cg.alpha -= Time.deltaTime * 2f;
            yield return null;
        }
        menuUI.SetActive(false);
    }
}
