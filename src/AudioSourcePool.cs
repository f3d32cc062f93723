/*
 * Keeps a queue of disabled child AudioSource objects under one persistent host so sounds can
 * reuse them. GetAudioSource takes one from the queue, or makes a new one when the queue is empty,
 * then enables it and tracks it as active. ReturnAudioSource stops, clears and disables a source
 * and queues it again. PlayOneShot combines the two and hands the source back by coroutine once
 * the clip's length has passed. Sources made on demand join the queue when returned, so the pool
 * grows and never shrinks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Audio source pool to reuse AudioSource components instead of creating new ones
/// This reduces GC allocations and CPU usage
/// </summary>
public class AudioSourcePool : MonoBehaviour
{
    private static AudioSourcePool instance;
    /// <summary>
    /// Idle, disabled sources waiting for reuse; filled by InitializePool and ReturnAudioSource.
    /// </summary>
    private Queue<AudioSource> availableSources = new Queue<AudioSource>();
    /// <summary>
    /// Sources handed out and not yet returned; it is read only for the count in LogPoolStats.
    /// </summary>
    private HashSet<AudioSource> activeSources = new HashSet<AudioSource>();
    
    [SerializeField] private int initialPoolSize = 5;
    [SerializeField] private AudioSource audioSourcePrefab;
    
    public static AudioSourcePool Instance
    {
        get
        {
            // Awake runs during AddComponent here, so a pool created through this getter is filled
            // with initialPoolSize sources, 5 by the serialized default.
            if (instance == null)
            {
                GameObject poolGO = new GameObject("AudioSourcePool");
                instance = poolGO.AddComponent<AudioSourcePool>();
                DontDestroyOnLoad(poolGO);
            }
            return instance;
        }
    }
    
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        
        InitializePool();
    }
    
    private void InitializePool()
    {
        for (int i = 0; i < initialPoolSize; i++)
        {
            AudioSource source = CreateNewAudioSource();
            availableSources.Enqueue(source);
        }
        ProductionLogger.LogImportant($"AudioSourcePool initialized with {initialPoolSize} sources");
    }
    
    private AudioSource CreateNewAudioSource()
    {
        GameObject sourceGO = new GameObject("PooledAudioSource");
        // Parenting to the pool object means the sources persist across scene loads together with
        // it.
        sourceGO.transform.SetParent(transform);
        AudioSource source = sourceGO.AddComponent<AudioSource>();
        source.gameObject.SetActive(false);
        return source;
    }
    
    public AudioSource GetAudioSource()
    {
        AudioSource source;
        
        if (availableSources.Count > 0)
        {
            source = availableSources.Dequeue();
        }
        else
        {
            // Create new one if pool is empty
            source = CreateNewAudioSource();
        }
        
        source.gameObject.SetActive(true);
        activeSources.Add(source);
        return source;
    }
    
    /// <summary>
    /// Returning one source twice enqueues it twice, and GetAudioSource can then hand the same
    /// source to two callers.
    /// </summary>
    public void ReturnAudioSource(AudioSource source)
    {
        if (source == null) return;
        
        source.Stop();
        source.clip = null;
        source.gameObject.SetActive(false);
        activeSources.Remove(source);
        availableSources.Enqueue(source);
    }
    
    public void PlayOneShot(AudioClip clip, float volume = 1.0f)
    {
        if (clip == null) return;
        
        AudioSource source = GetAudioSource();
        source.volume = volume;
        source.PlayOneShot(clip);
        
        // Return to pool after clip finishes
        StartCoroutine(ReturnSourceAfterDelay(source, clip.length));
    }
    
    private System.Collections.IEnumerator ReturnSourceAfterDelay(AudioSource source, float delay)
    {
        // The 0.1 s margin comes after the clip's length; for example, a 2 s clip frees its source
        // after 2.1 s.
        yield return new WaitForSeconds(delay + 0.1f);
        ReturnAudioSource(source);
    }
    
    public void LogPoolStats()
    {
        ProductionLogger.LogImportant($"AudioSourcePool stats: {availableSources.Count} sources available, {activeSources.Count} playing");
    }
}
