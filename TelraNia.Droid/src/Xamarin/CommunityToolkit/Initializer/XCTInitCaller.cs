using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
	//This is a work around because of https://github.com/xamarin/XamarinCommunityToolkit/issues/1403

	//Also tracked here https://github.com/xamarin/XamarinCommunityToolkit/issues/1314#issuecomment-647297285
	internal sealed class XCTInitCaller
	{
		/// <summary>
		/// Calling XCT.Init here keeps a reference to the toolkit so its assembly is loaded on
		/// Android.
		/// </summary>
		public void CallInit()
		{
			XCT.Init();
		}
	}
}
