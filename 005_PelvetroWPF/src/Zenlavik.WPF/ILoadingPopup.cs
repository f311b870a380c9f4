/*
 * Contract for showing a loading popup for a named file and hiding it again.
 */
namespace Zenlavik.WPF {
  public interface ILoadingPopup {
    void ShowLoadingPopup(string fileName);
    void HideLoadingPopup();
  }
}
