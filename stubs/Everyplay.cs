// Stand-in for the Everyplay screen-recording service. Recording is not supported on this
// machine: every query answers false and every request does nothing.
public class Everyplay
{
    public static Everyplay SharedInstance = new Everyplay();

    public bool IsSupported()
    {
        return false;
    }

    public bool IsRecordingSupported()
    {
        return false;
    }

    public bool FaceCamIsVideoRecordingSupported()
    {
        return false;
    }

    public bool IsRecording()
    {
        return false;
    }

    public void SetLowMemoryDevice(bool lowMemoryDevice)
    {
    }

    public void StartRecording()
    {
    }

    public void StopRecording()
    {
    }

    public void PlayLastRecording()
    {
    }

    public void Show()
    {
    }
}
