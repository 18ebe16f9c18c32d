//------------------------------------------------------------------------------
// Resource ids of the layouts in src/Resources/layout, kept in the source as Xamarin keeps it.
//------------------------------------------------------------------------------
namespace jalravex
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int btnaudio = 2131230720;
			public const int btnsaveandfinished = 2131230721;
			public const int client = 2131230722;
			public const int commentaireevenement = 2131230723;
			public const int date = 2131230724;
			public const int description = 2131230725;
			public const int editTextSignatureDescription = 2131230726;
			public const int localisation = 2131230727;
			public const int lsttaches = 2131230728;
			public const int lstevents = 2131230729;
			public const int objet = 2131230730;
			public const int photobtn = 2131230731;
			public const int photoevent = 2131230732;
			public const int recordbtn = 2131230733;
			public const int text1 = 2131230734;
			public const int text2 = 2131230735;
			public const int textView1 = 2131230736;
			public const int textebtn = 2131230737;
			public const int timeevent = 2131230738;
			public const int tvlogo = 2131230739;
			public const int webView1 = 2131230740;
			public const int webViewMain = 2131230741;
		}

		public partial class Layout
		{
			public const int activity_voirlestaches = 2131427328;
			public const int main = 2131427329;
			public const int simple_list_item2 = 2131427330;
			public const int validetache = 2131427331;
		}
	}
}
