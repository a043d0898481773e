/*
 * Finds every type in the assembly that defines Character which can be assigned to GameEvent,
 * including GameEvent itself, and caches both the type query and an array of their full names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GameCharacter.Vitals;

namespace Assets.Scripts.Application.Event
{
	public static class EventUtilities
	{
		private static IEnumerable<Type> implementationsCache;

		public static IEnumerable<Type> GetImplementations()
		{
			return implementationsCache ?? (implementationsCache =
					typeof (Character).Assembly.GetTypes().
							Where(mytype => typeof (GameEvent).IsAssignableFrom(mytype)));
		}

		private static string[] implementationNamesCache;

		public static string[] GetImplementationNames()
		{
			// The names come from the first call, so they are resolved once per run.
			return implementationNamesCache ?? (implementationNamesCache = GetImplementations().Select(s => s.FullName).ToArray());
		}
	}
}
