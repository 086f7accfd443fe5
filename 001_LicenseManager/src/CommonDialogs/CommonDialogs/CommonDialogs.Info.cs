/*
 * Builds an InfoDialog from the given InfoData and shows it, ignoring the dialog's return value.
 */
using CommonDialogs.GUI;


namespace CommonDialogs.CommonDialogs
{
  public class Info
  {
    public static void Show(InfoData infData)
    {
      var dialog = new InfoDialog(infData);
      dialog.ShowDialog();
    }
  }
}
