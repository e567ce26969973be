using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public enum GameState { InMenu, InGame }
public enum FadeType { In, Out }
