// Stand-in for the Psf.Metronome.Abstractions package, which no registry serves, and for the
// monitoring service behind it: Publish writes each event as one line to standard output.
using System;
using System.Linq;

namespace Psf.Metronome.Abstractions
{
    public interface IMetronomeEvent
    {
    }

    public static class MetronomeManager
    {
        /// <summary>
        /// Writes the event's type name, then its public properties as name=value; an exception is
        /// written by its type and message.
        /// </summary>
        public static void Publish(IMetronomeEvent metronomeEvent)
        {
            var properties = metronomeEvent.GetType().GetProperties().Select(property =>
            {
                var value = property.GetValue(metronomeEvent);
                var text = value is Exception exception ? $"{exception.GetType().Name}: {exception.Message}" : value;
                return $"{property.Name}={text}";
            });

            Console.WriteLine($"{metronomeEvent.GetType().Name} {string.Join(" ", properties)}");
        }
    }
}
