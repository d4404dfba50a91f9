/*
 * Adapts a C# delegate to the Google Play services IOnCompleteListener interface, calling it with
 * the finished Task.
 */
using System;
using Android.Gms.Tasks;
using Java.Lang;

namespace TelraNia.Droid
{

	public class OnCompleteListener : Java.Lang.Object, IOnCompleteListener
	{
		Action<Task> action;

		public OnCompleteListener(Action<Task> action)
		{
			this.action = action;
		}

		public void OnComplete(Task task)
		{
			action(task);
		}
	}
}
