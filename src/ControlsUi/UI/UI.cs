namespace ControlsUi.UI { }
