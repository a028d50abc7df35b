namespace Assets.Scripts.Photon { }
