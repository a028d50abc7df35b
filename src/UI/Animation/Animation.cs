namespace UI.Animation { }
