/*
 * Shows the camera preview and reads QR codes with the Google Mobile Vision barcode detector,
 * writing the raw text of a found code into the result view. InitGuiAccess binds the views and
 * shows the contact passed in the intent extras. StartWorkflow needs camera permission, then
 * builds the detector with this activity as its processor and starts the camera on the preview
 * surface. Detection callbacks may come from another thread, so the text is posted with
 * RunOnUiThread; the camera is stopped in OnDestroy.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Gms.Vision;
using Com.Google.Android.Gms.Vision.Barcodes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace WelriVo
{
  [Activity(Label = "@string/button_nav_qrScanner")]
  public class QrScannerActivity : MenuActivity, Detector.IProcessor
  {
    private SurfaceView cameraPreview;
    private TextView textView_ContactData;
    private TextView textViewQrResult;

    private BarcodeDetector barcodeDetector;
    private CameraSource cameraSource;

    public QrScannerActivity() : base(Resource.Layout.qrscanner, Resource.Id.qrDrawerLayout) {}

    protected override void InitGuiAccess()
    {
      cameraPreview = FindViewById<SurfaceView>(Resource.Id.cameraPreview);
      textView_ContactData = FindViewById<TextView>(Resource.Id.textView_ContactData);
      textViewQrResult = FindViewById<TextView>(Resource.Id.textViewQrResult);

      // the drawer opens the scanner without a contact
      if (!string.IsNullOrWhiteSpace(Intent.GetStringExtra("contactId_forQr")))
      {
        // Name and address of the passed contact go on two lines.
        textView_ContactData.Text = Intent.GetStringExtra("contactName_forQr") + "\n" + Intent.GetStringExtra("contactAddress_forQr");
      }
    }

    protected override async Task StartWorkflow()
    {
      // The request is only made when the check fails, because && stops early. On refusal an alert
      // is shown and no camera is built, so cameraSource stays null.
      if (await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>() != PermissionStatus.Granted &&
          await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>() != PermissionStatus.Granted)
      {
        new AlertDialog.Builder(this).SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle(Resources.GetText(Resource.String.pemission_error)).SetMessage(Resources.GetText(Resource.String.pemission_error_message)).Show();
        return;
      }

      barcodeDetector = new BarcodeDetector.Builder(this).SetBarcodeFormats(BarcodeFormat.QrCode).Build();
      barcodeDetector.SetProcessor(this);
      cameraSource = new CameraSource.Builder(this, barcodeDetector).SetAutoFocusEnabled(true).Build();
      cameraSource.Start(cameraPreview.Holder);
      textViewQrResult.SetText(Resource.String.qrScanner_hint);
    }

    public void ReceiveDetections(Detector.Detections detections)
    {
      var qrCodes = detections.DetectedItems;
      // When several codes are in view, only the first entry is shown.
      if (qrCodes.Size() != 0)
      {
        string text = ((Barcode)qrCodes.ValueAt(0)).RawValue;
        RunOnUiThread(() => textViewQrResult.Text = text);
      }
    }

    public void Release()
    {
      // The ?. covers the case where permission was refused and no camera was started.
      cameraSource?.Stop();
    }

    protected override void OnDestroy()
    {
      Release();
      base.OnDestroy();
    }
  }
}
