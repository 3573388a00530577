/*
 * Holds inspector references to a detail view and its selection button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Option: MonoBehaviour {
    public UIPart_DetailView detailView;
    public Button selectBtn;
}
