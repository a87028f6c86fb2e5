// The game's static fields as a fresh process holds them: Unity starts each run of the game with them so; a test
// process boots many worlds, so World.Boot puts them back each time (what the first boot found, before the game ran).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

static class Statics
{
	class Saved
	{
		public FieldInfo Field;
		public object Value;
	}

	static List<Saved> saved;

	/// <summary>Keeps the first values of the game's static fields, or puts them back on a later call.</summary>
	public static void Restore(Assembly game)
	{
		if (saved == null)
		{
			saved = new List<Saved>();
			foreach (Type t in Types(game))
			{
				// The class constructor runs first, so the kept values are the ones the static
				// initialisers set, not the type's defaults.
				RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Constants can't be set, so they are skipped.
					if (f.IsLiteral) continue;
					saved.Add(new Saved { Field = f, Value = Copy(f.GetValue(null)) });
				}
			}
			// The first call only records the values and puts nothing back.
			return;
		}
		foreach (Saved s in saved)
		{
			// This is copied again so that the game never holds the kept value itself.
			object first = Copy(s.Value);
			if (!s.Field.IsInitOnly)
			{
				s.Field.SetValue(null, first);
				continue;
			}
			// a readonly collection keeps its object: its contents go back
			object now = s.Field.GetValue(null);
			Type kind = now != null && now.GetType().IsGenericType ? now.GetType().GetGenericTypeDefinition() : null;
			// A readonly field still holds the object it had at the first call, so the array here
			// has the same length as the kept clone.
			if (now is Array slots && first is Array values)
				Array.Copy(values, slots, slots.Length);
			else if (now is IList list && first is IList items && !list.IsFixedSize)
			{
				list.Clear();
				foreach (object o in items) list.Add(o);
			}
			else if (now is IDictionary map && first is IDictionary entries)
			{
				map.Clear();
				foreach (DictionaryEntry e in entries) map.Add(e.Key, e.Value);
			}
			else if (kind == typeof(HashSet<>) || kind == typeof(Queue<>) || kind == typeof(Stack<>))
			{
				// a hash set, queue or stack: cleared, then given its first items (a stack's from the bottom up)
				Type type = now.GetType();
				type.GetMethod("Clear").Invoke(now, null);
				MethodInfo add = type.GetMethod(kind == typeof(Queue<>) ? "Enqueue" : kind == typeof(Stack<>) ? "Push" : "Add");
				foreach (object o in (IEnumerable)(kind == typeof(Stack<>) ? Reversed(first, type) : first)) add.Invoke(now, new[] { o });
			}
		}
	}

	static IEnumerable<Type> Types(Assembly game)
	{
		// Compiler-generated types and open generic types are left out, since an open generic
		// type's static fields can't be read.
		return game.GetTypes().Where(t => !t.ContainsGenericParameters && !t.Name.Contains("<") && !t.IsDefined(typeof(CompilerGeneratedAttribute), false));
	}

	// Collections are copied, so that the game's changes to them don't reach the kept values.
	static object Copy(object value)
	{
		if (value == null) return null;
		if (value is Array array) return array.Clone();
		Type type = value.GetType();
		if (type.IsGenericType && value is IEnumerable)
		{
			Type def = type.GetGenericTypeDefinition();
			if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(Stack<>))
			{
				Type items = def == typeof(Dictionary<,>) ? typeof(IDictionary<,>).MakeGenericType(type.GetGenericArguments()) : typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments());
				ConstructorInfo ctor = type.GetConstructor(new[] { items });
				// Stack<T> built from a sequence pushes the items in order, and a stack lists
				// itself top first. A stack pushed 1, 2, 3 lists 3, 2, 1, so the list is reversed
				// to 1, 2, 3 and the copy again has 3 on top.
				if (ctor != null) return ctor.Invoke(new[] { def == typeof(Stack<>) ? Reversed(value, type) : value });
			}
		}
		return value;
	}

	static object Reversed(object stack, Type type)
	{
		MethodInfo toArray = type.GetMethod("ToArray");
		Array a = (Array)toArray.Invoke(stack, null);
		Array.Reverse(a);
		return a;
	}
}
