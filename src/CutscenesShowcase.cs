/*
 * Plays one of four Spine cutscenes chosen by CutscenesManager, then moves to another scene. Start
 * keeps the chosen skeleton, destroys the other three, and sets its skin from the current
 * language. Outside showcase mode it also unlocks the cutscene, plus an achievement for endings
 * two and three. A key press after the first second, or the animation's End event, leads either to
 * the main menu (showcase or end mode) or to loading(). loading() shows a preload overlay, runs
 * random data generation with progress text, then loads the House scene.
 */
using UnityEngine;
using System.Collections;
using System;

public class CutscenesShowcase : MonoBehaviour {
    public SkeletonAnimation startOne;
    public SkeletonAnimation endOne;
    public SkeletonAnimation endTwo;
    public SkeletonAnimation endThree;


    /// <summary>
    /// Found inside the preload overlay by overlayShowed and reused by the progress and loading
    /// handlers that follow.
    /// </summary>
    tk2dTextMesh loadingText;
    private string sceneName;
    private bool isCanSkip = false;
    private SkeletonAnimation anim;
    private AsyncOperation asyncl;
    private bool isShowcase;
    private bool isEnd;
    /// <summary>
    /// realLangs and systemLangs are parallel: the language code at an index of systemLangs maps to
    /// the skin name at the same index of realLangs.
    /// </summary>
    private string[] realLangs = new string[] { "RU", "ENG", "BRA", "CHI", "FRA", "GER", "ITA", "JAP", "KOR", "POL", "SPA" };
    private string[] systemLangs = { "ru", "en", "pt-BR", "zh-CHS", "fr", "de", "it", "ja", "ko", "pl", "es" };
    private string randomGenerationText = string.Empty;

    void Start ()
    {
        String currentScene = CutscenesManager.getI.cutsceneForShow;
        isShowcase = CutscenesManager.getI.isShowcaseMode;
        isEnd = CutscenesManager.getI.isEnd;

        // currentScene must be one of the four names below, as every line after the switch uses
        // anim.
        switch (currentScene)
        {
            case "start_1":
                Destroy(endOne.gameObject);
                Destroy(endTwo.gameObject);
                Destroy(endThree.gameObject);
                anim = startOne;
                break;
            case "end_1":
                Destroy(startOne.gameObject);
                Destroy(endTwo.gameObject);
                Destroy(endThree.gameObject);
                anim = endOne;
                if (!isShowcase) CutscenesManager.getI.unlockCutscene("end_1");
            break;
            case "end_2":
                Destroy(startOne.gameObject);
                Destroy(endOne.gameObject);
                Destroy(endThree.gameObject);
                anim = endTwo;
                if (!isShowcase)
                {
                    AchievementsManager.getI.achievementUnlocked("achievement_7");
                    CutscenesManager.getI.unlockCutscene("end_2");
                }
            break;
            case "end_3":
                Destroy(startOne.gameObject);
                Destroy(endOne.gameObject);
                Destroy(endTwo.gameObject);
                anim = endThree;
                if (!isShowcase)
                {
                    AchievementsManager.getI.achievementUnlocked("achievement_8");
                    CutscenesManager.getI.unlockCutscene("end_3");
                }
            break;
        }

        // Skin names come from realLangs; for example language "fr" is found at index 4 and gives
        // skin "FRA". Reset follows so the skeleton picks up the new initial skin.
        anim.initialSkinName = getrealNameBySystemName(LanguageManager.Instance.language);
        anim.Reset();

        anim.gameObject.SetActive(true);

        // Russian has its own sound event, named by the scene plus "_ru", for example "end_2_ru".
        if (LanguageManager.Instance.language == "ru")
        {
            GetComponent<EventSounds>().ReceiveEvent(currentScene + "_ru");
        }
        else
        {
            GetComponent<EventSounds>().ReceiveEvent(currentScene);
        }
        // Keys pressed in the first second are ignored; letSkip opens skipping when the delay runs
        // out.
        Invoke("letSkip", 1f);
        anim.state.End += onCutsceneEnded;
    }

    /// <summary>
    /// Linear search over systemLangs; a language code not listed there gives string.Empty as the
    /// skin name.
    /// </summary>
    private string getrealNameBySystemName(string systemName)
    {
        string realLang = string.Empty;
        for (int i = 0; i < systemLangs.Length; i++)
        {
            if(systemLangs[i] == systemName)
            {
                realLang = realLangs[i];
                break;
            }
        }

        return realLang;
    }

    private void letSkip()
    {
        isCanSkip = true;
    }

    void Update()
    {
        // The flag is cleared before skip, so one press leads to one skip.
        if (isCanSkip && Input.anyKeyDown)
        {
            isCanSkip = false;
            skip();
        }

    }

    private void skip()
    {
        Destroy(anim.gameObject);
        GetComponent<EventSounds>().ReceiveEvent("stop");
        // Showcase and end modes return to the main menu; a first play goes on to data generation
        // and the House scene.
        if(isShowcase || isEnd)
        {

            sceneName = "main_menu";
            StartCoroutine("loadScene");
        }
        else
        loading();

    }

    private void onCutsceneEnded(Spine.AnimationState state, int trackIndex)
    {
        if(isShowcase || isEnd)
        {
            isCanSkip = false;
            // In end mode the last ending quits the application; the main menu load below is still
            // started.
            if(isEnd && CutscenesManager.getI.cutsceneForShow == "end_3")
            Application.Quit();
            sceneName = "main_menu";
            StartCoroutine("loadScene");
        }
        else
        {
        loading();
        }
    }

    void loading()
    {
        // Unsubscribes and stops skipping, so neither the cutscene's end after a skip nor a key
        // after its end can start loading a second time.
        anim.state.End -= onCutsceneEnded;
        isCanSkip = false;
        UI_PreloadOverlay.add("loading").onShowed_evnt += overlayShowed;
    }

    void overlayShowed(UI_PreloadOverlay overlay)
    {
        // The localized label is looked up once and kept for all later progress updates.
        if (randomGenerationText == String.Empty)
        {
            randomGenerationText = LanguageManager.Instance.GetTextValue("Random generation");
        }

        overlay.onShowed_evnt -= overlayShowed;
        loadingText = overlay.transform.FindChild("loading").FindChild("texts").FindChild("loading_txt").GetComponent<tk2dTextMesh>();
        loadingText.text = randomGenerationText + ": 1%";
        loadingText.Commit();
        RandomDataGenerator.instance.generateData(99 );
        RandomDataGenerator.instance.onFloorGenerated_evnt += onFloorGenerated;
        RandomDataGenerator.instance.onAllGenerated_evnt += onAllDataGenerated;
    }

    void onFloorGenerated(int numOfGeneratedFloors)
    {
        loadingText.text = randomGenerationText + ": " + numOfGeneratedFloors + "%";
        loadingText.Commit();
    }

    /// <summary>
    /// Both handlers are removed so the generator stops calling this object once the House load
    /// begins.
    /// </summary>
    void onAllDataGenerated(RandomDataGenerator dataGenerator)
    {
        RandomDataGenerator.instance.onFloorGenerated_evnt -= onFloorGenerated;
        RandomDataGenerator.instance.onAllGenerated_evnt -= onAllDataGenerated;

        loadGameplayScene();
    }


    void loadGameplayScene()
    {
        loadingText.text = LanguageManager.Instance.GetTextValue("Loading") + "...";
        loadingText.Commit();
        sceneName = "House";
        StartCoroutine("loadScene");
    }

    /// <summary>
    /// Reads sceneName, so callers set it before starting the coroutine; each loop waits one frame
    /// until the load is done.
    /// </summary>
    System.Collections.IEnumerator loadScene()
    {
        asyncl = Application.LoadLevelAsync(sceneName);
        asyncl.priority = 0;


        while (!asyncl.isDone)
        {
            yield return Time.deltaTime;
        }
    }
}
