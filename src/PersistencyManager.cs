/*
 * In Awake, finds the GameManager by its tag and gathers the sibling persistence components on the
 * same GameObject, so the controllers can reach each other and the game manager through this
 * component.
 */
using UnityEngine;

public class PersistencyManager : MonoBehaviour
{
    public GameManager gameManager;
    public QueueHttpController queueHttpController;
    public SaveWindowController saveWindowController;
    public LoadWindowController loadWindowController;
    public LoadWorkspaceController loadWorkspaceController;
    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        queueHttpController = GetComponent<QueueHttpController>();
        saveWindowController = GetComponent<SaveWindowController>();
        loadWindowController = GetComponent<LoadWindowController>();
        loadWorkspaceController = GetComponent<LoadWorkspaceController>();
    }

}
