/// <summary>
/// The mean of the last `period` samples; until `period` samples have arrived the window holds the initial value.
/// </summary>
public class MovingAverage
{
    private float[] _samples;
    private int _next;

    public MovingAverage(int period, float initialValue = 0.0f)
    {
        _samples = new float[period];
        for (int i = 0; i < period; i++)
        {
            _samples[i] = initialValue;
        }
    }

    public void AddSample(float sample)
    {
        _samples[_next] = sample;
        _next = (_next + 1) % _samples.Length;
    }

    public float GetAverage()
    {
        float sum = 0.0f;
        for (int i = 0; i < _samples.Length; i++)
        {
            sum += _samples[i];
        }
        return sum / _samples.Length;
    }
}
