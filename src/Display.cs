/*
 * Holds global rendering-quality switches and chooses them from a device tier. Assigning
 * DeviceClassify stores the tier and at once reapplies the matching preset, which sets every
 * effect flag and the shown-player count together. The memory tier is then applied only as an
 * override that turns distortion off. Power-safe mode and the 3D mode are separate flags that the
 * presets never touch.
 */
using UnityEngine;


public class Display
{
    public static DEVICE_CLASSIFY DeviceClassify
    {
        get { return m_DeviceClassify; }
        // The preset is reapplied on every assignment, even when the tier is unchanged; until the
        // first assignment or a direct call, the field initialisers below stay in effect.
        set { m_DeviceClassify = value; LoadDisplayEffectByDeviceClassify(); }
    }

    public static void LoadDisplayEffectByDeviceClassify()
    {
        if (m_DeviceClassify == DEVICE_CLASSIFY.LOW)
        {
            bShowProjector = false;
            bOpenDistortion = false;
            bUseLowAsset = true;
            bVisibleCulling = false;
            bCameraBlur = false;
            bShowSceneEvent = false;
            m_nShowPlayerCount = 5;
        }
        else if (m_DeviceClassify == DEVICE_CLASSIFY.MIDDLE)
        {
            bShowProjector = false;
            bOpenDistortion = false;
            bUseLowAsset = true;
            bVisibleCulling = true;
            bCameraBlur = false;
            bShowSceneEvent = true;
            m_nShowPlayerCount = 7;
        }
        else
        {
            // Every tier other than LOW or MIDDLE lands here and gets all effects on, low assets
            // off and 10 shown players.
            bShowProjector = true;
            bOpenDistortion = true;
            bUseLowAsset = false;
            bVisibleCulling = true;
            bCameraBlur = true;
            bShowSceneEvent = true;
            m_nShowPlayerCount = 10;
        }
        // This runs after the tier preset, so a LOW memory tier disables distortion even on the
        // top tier; changing MemoryClassify alone does not reapply anything, so set it before
        // DeviceClassify.
        if (MemoryClassify == MEMORY_CLASSIFY.LOW)
        {
            bOpenDistortion = false;
        }
    }

    static DEVICE_CLASSIFY m_DeviceClassify = DEVICE_CLASSIFY.MIDDLE;
    public static MEMORY_CLASSIFY MemoryClassify = MEMORY_CLASSIFY.HIGH;
    static bool m_bSafePowerMode = false;

    public static bool bShowProjector = false;
    public static bool bOpenDistortion = false;
    public static bool bUseLowAsset = true;
    public static bool bVisibleCulling = false;
    public static bool bCameraBlur = true;
    public static bool bShowSceneEvent = false;

    private static bool m_bMode3D = true;

    public static bool bSafePowerMode
    {
        get { return m_bSafePowerMode; }
    }
    public static void EnterPowerSafeMode()
    {
        // Entering twice has no further effect, and the flag changes no effect setting here.
        if (m_bSafePowerMode) return;
        m_bSafePowerMode = true;
    }
    public static void LeavePowerSafeMode()
    {
        m_bSafePowerMode = false;
    }
    public static bool Mode3D
    {
        set
        {
            bool bOld = m_bMode3D;
            m_bMode3D = value;
            // OnMode3DChanged runs only when the stored value really flips, so assigning the same
            // value again does nothing.
            if (bOld != m_bMode3D)
                OnMode3DChanged();
        }
        get
        {
            return m_bMode3D;
        }
    }

    private static void OnMode3DChanged()
    {
    }

    public static int m_nShowPlayerCount = 7;
}
