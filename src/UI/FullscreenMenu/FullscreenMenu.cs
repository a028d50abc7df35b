namespace UI.FullscreenMenu { }
