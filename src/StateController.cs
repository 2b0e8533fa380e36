/*
 * Drives a narrator that reacts to sorter, filler, counter and hallway events with escalating
 * voice clips, and can end the escalation by loading a scene. OnEnable loads progress and three
 * wrong-action flags from PlayerPrefs, and LoadMaze writes them back before the scene change. Each
 * station handler raises its own level, picks a clip through PlayNarrator, and restarts a reset
 * coroutine. That coroutine opens a timed window after narration ends, and further calls only
 * count inside it. Update copies the audio source's playing state into isAudioPlaying, which the
 * coroutines poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StateController : MonoBehaviour
{
    /// <summary>
    /// Defaults to 1 when PlayerPrefs has no "levelOn" key, and the value 1 is what makes
    /// PlayInitialAudio play the intro clip.
    /// </summary>
    private int levelOn = 1;

    /// <summary>
    /// Last value passed to SetHallway; only an increase over it triggers OnHallway.
    /// </summary>
    private int hallwayLevel = 0;

    public enum AnnoyanceType{
        HALLWAY,
        SORTER,
        FILLER,
        FILLERSPAM,
        COUNTER,
        COUNTERSPAM,
        ALL
    }

    /// <summary>
    /// One narrator clip entry: PlayNarrator chooses among entries whose annoyance matches the
    /// requested type or is ALL, and whose level equals the requested level.
    /// </summary>
    [System.Serializable]
    public class AudioTypes{
        [SerializeField] public AudioClip audioClip;
        [SerializeField] public AnnoyanceType annoyance;
        [SerializeField] public int level;
    }

    //Sorter
    private int sorterAnnoyanceLevel = 0;
    /// <summary>
    /// True only during the window SorterReset opens after narration ends; while it is true,
    /// OnSorter counts further calls.
    /// </summary>
    private bool sorterCooldown = false;
    private float sorterCooldownLength = 15f;
    /// <summary>
    /// Stored in PlayerPrefs as 0 or 1, so a wrong sort from an earlier run lets level 3 end the
    /// sorter escalation instead of level 4.
    /// </summary>
    private bool hasWrongSort = false;

    //Filler
    private int fillerMissAnnoyanceLevel = 0;
    private bool fillerCooldown = false;
    private float fillerMissCooldownLength = 10f;
    private bool hasWrongFill = false;
    private bool isFillerSpam = false;
    
    //Counter
    private int counterMissAnnoyanceLevel = 0;
    private bool counterCooldown = false;
    private float counterMissCooldownLength = 15f;
    private bool hasWrongCount = false;
    private bool isCounterSpam = false;

    /// <summary>
    /// Set from audioSource.isPlaying every frame by Update.
    /// </summary>
    private bool isAudioPlaying = false;

    //Audio
    [SerializeField] public List<AudioTypes> audioTypes;
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip introClip;
    bool canPlayerMove;
    [SerializeField] HexabodyVR.PlayerController.HexaBodyPlayer3 playerController;

    Vector3 playerPosition;

    void Awake()
    {
    }

    /// <summary>
    /// Data must load first because PlayInitialAudio reads levelOn.
    /// </summary>
    void OnEnable() {
        LoadData();
        PlayInitialAudio();
    }

    private void Update() {
        if(audioSource.isPlaying){
            Debug.Log(fillerCooldown);
            isAudioPlaying = true;
        }else{
            isAudioPlaying = false;
        }
    }

    /// <summary>
    /// Each key is read if present, or written with the current default if missing. A stored value
    /// other than 1 leaves the flag at its default of false.
    /// </summary>
    private void LoadData(){
        //Load Level ON Data
        if(PlayerPrefs.HasKey("levelOn")){
            levelOn = PlayerPrefs.GetInt("levelOn");
        }else{
            PlayerPrefs.SetInt("levelOn", levelOn);
        }

        //WrongSort
        if(PlayerPrefs.HasKey("hasWrongSort")){
            int val =  PlayerPrefs.GetInt("hasWrongSort");
            if(val == 1){
                hasWrongSort = true;
            }
        }else{
            int value = 0;
            if(hasWrongSort){
                value = 1;
            }
            PlayerPrefs.SetInt("hasWrongSort", value);
        }

        //WrongSCount
        if(PlayerPrefs.HasKey("hasWrongCount")){
            int val =  PlayerPrefs.GetInt("hasWrongCount");
            if(val == 1){
                hasWrongCount = true;
            }
        }else{
            int value = 0;
            if(hasWrongCount){
                value = 1;
            }
            PlayerPrefs.SetInt("hasWrongCount", value);
        }

        //WrongSFill
        if(PlayerPrefs.HasKey("hasWrongFill")){
            int val =  PlayerPrefs.GetInt("hasWrongFill");
            if(val == 1){
                hasWrongFill = true;
            }
        }else{
            int value = 0;
            if(hasWrongFill){
                value = 1;
            }
            PlayerPrefs.SetInt("hasWrongFill", value);
        }
    }

    private void PlayInitialAudio(){
        if(levelOn == 1){
            audioSource.PlayOneShot(introClip);
            StartCoroutine("WaitBeginning");
        }
    }

    /// <summary>
    /// Movement stays locked for one second unconditionally, then until Update reports that the
    /// audio has stopped.
    /// </summary>
    IEnumerator WaitBeginning(){
        canPlayerMove = false;
        playerController.canMove = false;
        yield return new WaitForSeconds(1f);
        while(isAudioPlaying){
            yield return null;
        }
        canPlayerMove = true;
        playerController.canMove = true;
        yield return null;
    }

    /// <summary>
    /// Stops narration, advances levelOn, saves it with the three flags as 0 or 1, then loads by
    /// build index levelOn - 1; for example levelOn 1 becomes 2 and build index 1 is loaded.
    /// </summary>
    private void LoadMaze(){
        audioSource.Stop();
        //Go to maze
        levelOn += 1;
        PlayerPrefs.SetInt("levelOn", levelOn);

        //Tally up all the wrong flags
        int value = 0;
        if(hasWrongSort){
            value = 1;
        }
        PlayerPrefs.SetInt("hasWrongSort", value);
        Debug.Log(hasWrongSort);

        value = 0;
        if(hasWrongCount){
            value = 1;
        }
        PlayerPrefs.SetInt("hasWrongCount", value);        

        value = 0;
        if(hasWrongFill){
            value = 1;
        }
        PlayerPrefs.SetInt("hasWrongFill", value);  

        PlayerPrefs.Save();

        SceneManager.LoadSceneAsync(levelOn - 1);
    }

    //SORTER
    public void OnSorter(){
        //Check if player has interacted yet
        if(sorterAnnoyanceLevel == 0 || sorterCooldown){
            //Check if dispenser has stopped dispensing
            if(audioSource.isPlaying) return;

            // The gate above lets the first call through and later calls only while sorterCooldown
            // is true; calls during narration or outside the window are dropped without counting.
            sorterAnnoyanceLevel++;
            // Restarting the named coroutine means each counted call closes the window again, and
            // a new 15-second window opens only after the new narration ends, instead of timers
            // stacking.
            StopCoroutine("SorterReset");
            StartCoroutine("SorterReset");

            switch (sorterAnnoyanceLevel)
            {
                case 1:
                    PlayNarrator(AnnoyanceType.SORTER, sorterAnnoyanceLevel);
                    break;
                case 2:
                    PlayNarrator(AnnoyanceType.SORTER, sorterAnnoyanceLevel);
                    break;
                // With hasWrongSort loaded true from an earlier run, three counted calls load the
                // maze; otherwise a third clip plays, and a fourth call sets the flag and loads
                // it.
                case 3:
                    if(hasWrongSort){ 
                        LoadMaze();
                    }else{
                        PlayNarrator(AnnoyanceType.SORTER, sorterAnnoyanceLevel);
                    }
                    break;
                case 4:
                    hasWrongSort = true;
                    LoadMaze();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a fresh candidate list on each call; the integer Random.Range excludes its upper
    /// bound, so every index in the list can be picked. With no matching entry nothing plays.
    /// </summary>
    private void PlayNarrator(AnnoyanceType type, int level){
        List<AudioClip> pickList = new List<AudioClip>();
        foreach (var item in audioTypes)
        {
            if(item.annoyance == type || item.annoyance == AnnoyanceType.ALL){
                if(item.level == level){
                    pickList.Add(item.audioClip);
                }
            }
        }
        if(pickList.Count > 0){
            int randNum = Random.Range(0, pickList.Count);
            audioSource.PlayOneShot(pickList[randNum]);
        }
    }

    //HALLWAY
    public void SetHallway(int val){
        // A lower value is only recorded, so a later rise fires OnHallway again; for example 2,
        // then 1, then 2 triggers level 2 twice.
        if(val > hallwayLevel){
            hallwayLevel = val;
            OnHallway();
        }else{
            hallwayLevel = val;
        }
    }

    /// <summary>
    /// When audio is playing, SetHallway has already stored the level, so this clip is skipped and
    /// never replayed.
    /// </summary>
    public void OnHallway(){
        //Check if dispenser has stopped dispensing
        if(audioSource.isPlaying) return;

        switch (hallwayLevel)
        {
            case 1:
                PlayNarrator(AnnoyanceType.HALLWAY, hallwayLevel);
                break;
            case 2:
                PlayNarrator(AnnoyanceType.HALLWAY, hallwayLevel);
                break;
            case 3:
                PlayNarrator(AnnoyanceType.HALLWAY, hallwayLevel);
                break;
            // Level 4 loads the maze with no flag check and no flag change.
            case 4:
                LoadMaze();
                break;
            default:
                break;
        }
    }
    //COUNTER
    public void OnCounter(){
        // Same gate and escalation as OnSorter, with the 15-second window from CounterReset;
        // isCounterSpam only picks the clip type at levels 1 and 2.
        if(counterMissAnnoyanceLevel == 0 || counterCooldown){
            //Check if dispenser has stopped dispensing
            if(audioSource.isPlaying) return;

            counterMissAnnoyanceLevel++;
            StopCoroutine("CounterReset");
            StartCoroutine("CounterReset");

            switch (counterMissAnnoyanceLevel)
            {
                case 1:
                    if(isCounterSpam){
                        PlayNarrator(AnnoyanceType.COUNTERSPAM, counterMissAnnoyanceLevel);
                    }else{
                        PlayNarrator(AnnoyanceType.COUNTER, counterMissAnnoyanceLevel);
                    }
                    break;
                case 2:
                    if(isCounterSpam){
                        PlayNarrator(AnnoyanceType.COUNTERSPAM, counterMissAnnoyanceLevel);
                    }else{
                        PlayNarrator(AnnoyanceType.COUNTER, counterMissAnnoyanceLevel);
                    }
                    break;
                case 3:
                    if(hasWrongCount){
                        isCounterSpam = false;
                        LoadMaze();
                    }else{
                        // Level 3 always uses plain COUNTER clips, even when reached through
                        // OnCounterSpam.
                        PlayNarrator(AnnoyanceType.COUNTER, counterMissAnnoyanceLevel);
                    }
                    break;
                case 4:
                    hasWrongCount = true;
                    isCounterSpam = false;
                    LoadMaze();
                    break;
                default:
                    break;
            }
        }
    }

        /// <summary>
        /// The flag is set around a single OnCounter call and cleared afterwards, so it never
        /// outlasts that call, even when OnCounter returns early.
        /// </summary>
        public void OnCounterSpam(){
            isCounterSpam = true;
            OnCounter();
            isCounterSpam = false;
        }

        //FILLER
        public void OnFiller(){
            // Mirrors OnCounter, except that FillerReset keeps the counting window open for 10
            // seconds.
            if(fillerMissAnnoyanceLevel == 0 || fillerCooldown){
                //Check if dispenser has stopped dispensing
                if(audioSource.isPlaying) return;

                fillerMissAnnoyanceLevel++;
                StopCoroutine("FillerReset");
                StartCoroutine("FillerReset");

                switch (fillerMissAnnoyanceLevel)
                {
                    case 1:
                        if(isFillerSpam){
                            PlayNarrator(AnnoyanceType.FILLERSPAM, fillerMissAnnoyanceLevel);
                        }else{
                            PlayNarrator(AnnoyanceType.FILLER, fillerMissAnnoyanceLevel);
                        }
                        break;
                    case 2:
                        if(isFillerSpam){
                            PlayNarrator(AnnoyanceType.FILLERSPAM, fillerMissAnnoyanceLevel);
                        }else{
                            PlayNarrator(AnnoyanceType.FILLER, fillerMissAnnoyanceLevel);
                        }
                        break;
                    case 3:
                        if(hasWrongFill){
                            isFillerSpam = false;
                            LoadMaze();
                        }else{
                            PlayNarrator(AnnoyanceType.FILLER, fillerMissAnnoyanceLevel);
                        }
                        break;
                    case 4:
                        hasWrongFill = true;
                        isFillerSpam = false;
                        LoadMaze();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// As with OnCounterSpam, the flag lasts only for this one OnFiller call.
        /// </summary>
        public void OnFillerSpam(){
            isFillerSpam = true;
            OnFiller();
            isFillerSpam = false;
        }

        //SORTER END
        public void OnSorterWrongObject(){
            // Wrong-object events feed the same escalation as direct sorter and counter events.
            OnSorter();
        }
        public void OnCounterWrongObject(){
            OnCounter();
        }

        // Coroutines
        IEnumerator SorterReset(){
            // The window closes first so that calls during the coming narration are ignored. It
            // opens after one second and the end of audio, then closes after sorterCooldownLength
            // and resets the level to 0.
            sorterCooldown = false;
            yield return new WaitForSeconds(1f);
            while(isAudioPlaying){
                yield return null;
            }
            sorterCooldown = true;
            yield return new WaitForSeconds(sorterCooldownLength);
            sorterCooldown = false;
            sorterAnnoyanceLevel = 0;
            yield return null;
        }
        
        /// <summary>
        /// Same sequence as SorterReset, using the 10-second filler window.
        /// </summary>
        IEnumerator FillerReset(){
            fillerCooldown = false;
            yield return new WaitForSeconds(1f);

            while(isAudioPlaying){
                yield return null;
            }

            fillerCooldown = true;
            yield return new WaitForSeconds(fillerMissCooldownLength);
            fillerCooldown = false;
            fillerMissAnnoyanceLevel = 0;
            yield return null;
        }

        IEnumerator CounterReset(){
            counterCooldown = false;
            yield return new WaitForSeconds(1f);
            while(isAudioPlaying){
                yield return null;
            }
            counterCooldown = true;
            yield return new WaitForSeconds(counterMissCooldownLength);
            counterCooldown = false;
            counterMissAnnoyanceLevel = 0;
            yield return null;
        }
}
