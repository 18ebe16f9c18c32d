// Stand-in for the SignaturePad control: the app only declares a field of this type.
namespace SignaturePad
{
	public class SignaturePadView : Android.Views.View { }
}
