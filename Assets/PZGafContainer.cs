/*
 * Holds the movie clip reference that PZBoss reads after instantiating a boss prefab.
 */
using UnityEngine;

public class PZGafContainer : MonoBehaviour 
{
  public GAFMovieClip gafMovie;
}
