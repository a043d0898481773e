using System;
using UnityEngine;

namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// A tiered severity.
    /// </summary>
    public static class LogSeverityExtensions {
        /// <summary>
        /// Gets the associated colour of this severity.
        /// </summary>
        /// <param name="severity">The severity to get the colour of.</param>
        /// <returns>The colour of the severity level.</returns>
        public static Color GetColor(this LogSeverity severity){
            // Only INFO, WARNING and ERROR have colours; any other severity throws.
            switch (severity){
                case LogSeverity.INFO:
                    return new Color(0, 0.749f, 1);
                case LogSeverity.WARNING:
                    return new Color(0.949f, 0.737f, 0.039f);
                case LogSeverity.ERROR:
                    return new Color(1, 0.15f, 0);
                default:
                    throw new NotImplementedException("There is no colour set for severity '" + severity +
                                                      "'. This is a programming issue.");
            }
        }
    }
}
