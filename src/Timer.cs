/*
 * A Unity component that waits Delay seconds after it starts or is enabled, calls OnStart, and
 * then calls OnStop once Delay + Duration seconds have passed. Start and OnEnable both restart the
 * timing, and Reset does the same on demand.
 */
using UnityEngine;
	
/// <summary>
/// Execute function when time out.
/// 超时执行 script
/// </summary>
public class Timer : MonoBehaviour
{
	public delegate void StartCallback();
	public delegate void StopCallback();

    private float m_RemainDuration;
    private float m_RemainDelay;
    private float m_StartPlayTime;

    public float Delay { get; set; }
    public float Duration { get; set; }

    public StartCallback OnStart { get; set; }
    public StopCallback OnStop { get; set; }


	protected void Start()
	{
        StartImp();
	}

    protected void OnEnable()
    {
        StartImp();
    }

    private void StartImp()
    {
        m_RemainDuration = Duration;
        m_RemainDelay = Delay;
        m_StartPlayTime = Time.time;
    }

    public void Reset()
    {
        StartImp();
    }
	
	protected void Update()
	{
        float playingSeconds = Time.time - m_StartPlayTime;
		// A negative m_RemainDelay means the delay phase is over. Until then Update only counts
		// down and returns.
		if (m_RemainDelay >= 0.0f)
		{
            m_RemainDelay = Delay - playingSeconds;
			if (m_RemainDelay <= 0.0f)
			{
                // Below zero, so that OnStart fires only once, even when the delay ends at exactly 0.
                m_RemainDelay = -1.0f;
                if (OnStart != null)
                {
                    OnStart();
                }
			}
            return;
		}

        if (m_RemainDuration >= 0.0f)
        {
            // This is measured from the start, not from OnStart, so Delay 1 and Duration 2 call
            // OnStop at about 3 s. The frame that ends the delay does not check the duration.
            m_RemainDuration = Delay + Duration - playingSeconds;
            if (m_RemainDuration <= 0.0f)
            {
                if (OnStop != null)
                {
                    OnStop();
                }
            }
        }
	}
}
