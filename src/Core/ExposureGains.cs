/*
 * Divides one frame's exposure gain between time and running by their rates: a gain of 3 with time
 * rate 1 and run rate 2 while running splits into 1 and 2.
 */
namespace Exposure.Core;

// Splits the exposure gained in a frame between time spent out and running,
// in proportion to their rates.
public static class ExposureGains
{
    // With no usable rate the whole gain counts as time.
    public static (double Time, double Running) SplitFrame(double gained, float timeRate, float runRate, bool isRunning)
    {
        // A gain of NaN, zero or below zero yields nothing for either part.
        if (!(gained > 0)) return (0, 0);

        double time = timeRate > 0 ? timeRate : 0;
        double running = isRunning && runRate > 0 ? runRate : 0;
        double sum = time + running;
        if (sum <= 0) return (gained, 0);

        return (gained * time / sum, gained * running / sum);
    }
}
