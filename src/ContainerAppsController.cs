/*
 * The dock: one button per started app, labelled with its name, which opens a new window of the
 * app. Sits on the GameManager object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContainerAppsController : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform dock;

    private GameManager gameManager;
    private readonly Dictionary<string, GameObject> appButtons = new Dictionary<string, GameObject>();

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    public void SetButtons(string appId, string appName, string appUrl)
    {
        if (appButtons.TryGetValue(appId, out GameObject existing) && existing != null)
        {
            return;
        }

        GameObject buttonObject = Instantiate(buttonPrefab, dock);
        buttonObject.name = appName;
        buttonObject.SetActive(true);
        buttonObject.GetComponentInChildren<TextMeshProUGUI>().text = appName;

        buttonObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            gameManager.instantiateWindowController.InstantiateApp("", appId, appName, appUrl);
        });

        appButtons[appId] = buttonObject;
    }
}
