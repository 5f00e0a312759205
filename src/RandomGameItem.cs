/*
 * Lays out the opening row of game items, then recycles each item the mail man leaves by sending
 * it further along x. Start records the left start position, spawns the items one after another on
 * random sides and dispatches the whole list. After that, every exit event picks a new side and
 * moves the exited item past the furthest point so far. Both paths share _lastPosition and advance
 * it before each placement, so while the step range is positive each new or recycled item lands
 * further along than the one placed before it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places START_GAME_ITEM_COUNT items ahead of startTransformLeft, each a random step further
/// along x and on a random side. When the mail man leaves an item, that item is moved ahead of the
/// furthest one.
/// </summary>
public class RandomGameItem : Norveren.SceneController
{
    private const int START_GAME_ITEM_COUNT = 8;

    public const int MAXIMAL_STEP_GAME_ITEM_BOX = 25;

    public const int MINIMAL_STEP_GAME_ITEM = 15;

    public Transform startTransformLeft;

    public Transform rightPosition;

    public const string EVENT_ON_GAME_ITEMS_SPAWN = "on_spawn_game_items";

    /// <summary>
    /// Running marker of the furthest item placed. Each placement adds a random whole step from
    /// _minimalStepGameItem up to MAXIMAL_STEP_GAME_ITEM_BOX - 1, because the int overload of
    /// Random.Range excludes its upper bound.
    /// </summary>
    private Vector3 _lastPosition;

    private MainController _mainController;

    /// <summary>
    /// The latest item the mail man left, kept so that a replay can move it ahead again.
    /// ResetPassedGameItem clears it.
    /// </summary>
    private GameObject _passedGameItemObj;

    /// <summary>
    /// Side for the next placement. _RandomSwitchSide rerolls it right before every placement reads
    /// it.
    /// </summary>
    private SideGameItem _sideGameItem;

    private List<GameObject> _listGameItemsObj = new List<GameObject>();

    private GameObject _gameItem;

    /// <summary>
    /// Lower bound of the random x step. With the default 20 each step is 20 to 24, so eight start
    /// items placed from x 0 end between x 160 and x 192.
    /// </summary>
    private int _minimalStepGameItem = 20;

    private int _index = 1;

    private enum SideGameItem
    {
        Left,

        Right
    }

    private void Start()
    {
        _mainController = (MainController)GetInstance();
        _mainController.mailMan.AddListener(MailMan.EVENT_ON_COLLISION_EXIT_MAILBOX, _OnMailManExitGameItem);
        _mainController.AddListener(MainController.EVENT_ON_CLICK_REPLAY, _OnReplayGame);
        // This must be set before the spawn loop below, because each spawn adds its step to it.
        _lastPosition = startTransformLeft.position;
        // The prefab comes from the current game mode, so each mode lays out its own kind of item.
        _gameItem = _mainController.GetGameMode().GetGameItem();
        _SpawnGameItemsForStartGame();
    }

    /// <summary>
    /// A replay goes through the controller's RandomGameItem reference and moves the last passed
    /// item ahead again.
    /// </summary>
    private void _OnReplayGame(Norveren.Event.GameEvent evnt)
    {
        _mainController.randomGameItemComponent.RelocateGameItemsAfterGameOver();
    }

    public void SetMinimalStepGameItem(int step)
    {
        _minimalStepGameItem = step;
    }

    /// <summary>
    /// Advances _lastPosition, then gives the item its new target through SetPositionForRespawn
    /// instead of moving its transform here. Left items keep startTransformLeft's z plus the mode's
    /// left offset. Right items take rightPosition's z plus the right offset. Both callers reroll
    /// the side first.
    /// </summary>
    public void CalculatePositionForRespawnGameItem(GameObject gameItemObj)
    {
        _lastPosition += Random.Range(_minimalStepGameItem, MAXIMAL_STEP_GAME_ITEM_BOX) * Vector3.right;
        GameItem gameItem = gameItemObj.GetComponent<GameItem>();
        if (_sideGameItem == SideGameItem.Left)
        {
            Vector3 positionRespawn = _lastPosition + _mainController.GetGameMode().GetOffsetLeftMailBox();

            gameItem.SetPositionForRespawn(positionRespawn);
            gameItem.SetSide(GameItem.SideGameItem.Left);
            return;
        }
        if (_sideGameItem == SideGameItem.Right)
        {
            Vector3 positionRespawn = new Vector3(_lastPosition.x, _lastPosition.y, rightPosition.position.z);
            positionRespawn = positionRespawn + _mainController.GetGameMode().GetOffsetRightMailBox();    

            gameItem.SetPositionForRespawn(positionRespawn);
            gameItem.SetSide(GameItem.SideGameItem.Right);
        }
    }

    private void _SpawnGameItemStart()
    {
        // Each start item is a new instance of the mode's prefab, named GameItem1, GameItem2 and
        // so on, and registered with the controller.
        GameObject gameItemGameObject = Instantiate(_gameItem);
        gameItemGameObject.name = "GameItem" + _index;
        _index += 1;
        _listGameItemsObj.Add(gameItemGameObject);
        _mainController.AddGameItem(gameItemGameObject.GetComponent<GameItem>());

        Transform gameItemTransform = gameItemGameObject.transform;
        _lastPosition += Random.Range(_minimalStepGameItem, MAXIMAL_STEP_GAME_ITEM_BOX) * Vector3.right;
        if (_sideGameItem == SideGameItem.Left)
        {
            gameItemTransform.position = _lastPosition;
            gameItemGameObject.GetComponent<GameItem>().SetSide(GameItem.SideGameItem.Left);

            Vector3 offsetLeft = _mainController.GetGameMode().GetOffsetLeftMailBox();
            gameItemTransform.position += offsetLeft;

            return;
        }
        // Right side: x and y come from the marker, but z is replaced by rightPosition's z before
        // the offset is added.
        gameItemTransform.position = new Vector3(_lastPosition.x, _lastPosition.y, rightPosition.position.z);

        Vector3 offsetRight = _mainController.GetGameMode().GetOffsetRightMailBox();
        gameItemTransform.position += offsetRight;

        gameItemGameObject.GetComponent<GameItem>().SetSide(GameItem.SideGameItem.Right);
    }

    public void RelocateGameItemsAfterGameOver()
    {
        // Unity's bool conversion is false when no item has been passed yet or it was destroyed,
        // so a replay at that point moves nothing.
        if (_passedGameItemObj)
        {
            _RandomSwitchSide();
            CalculatePositionForRespawnGameItem(_passedGameItemObj);
        }
    }

    private void _OnMailManExitGameItem(Norveren.Event.GameEvent evnt)
    {
        // The event target is the exited item's GameObject. It is remembered as the passed item
        // and then recycled.
        GameObject gameItemObject = (GameObject)evnt.Target;
        _passedGameItemObj = gameItemObject;
        _RandomSwitchSide();
        CalculatePositionForRespawnGameItem(gameItemObject);
    }

    private void _SpawnGameItemsForStartGame()
    {
        for (int i = 0; i < START_GAME_ITEM_COUNT; i++)
        {
            _RandomSwitchSide();
            _SpawnGameItemStart();
        }

        // Dispatched once, after all items exist, with the list in spawn order, so index 0 is the
        // nearest item.
        Dispatch(EVENT_ON_GAME_ITEMS_SPAWN, new Norveren.Event.GameEvent(_listGameItemsObj));

    }

    private void _RandomSwitchSide()
    {
        // The int overload returns 0 to 999. Values 501 to 999 (499 of them) pick Right, and 0 to
        // 500 (501 of them) pick Left.
        int randomNumber = Random.Range(0, 1000);
        if (randomNumber > 500)
        {
            _sideGameItem = SideGameItem.Right;
            return;
        }
        _sideGameItem = SideGameItem.Left;

    }

    public void ResetPassedGameItem(GameItem gameItem)
    {
        // A null item maps to null, which matches only when nothing is recorded, so nothing
        // changes in that case.
        GameObject gameItemObj = gameItem != null ? gameItem.gameObject : null;
        if (gameItemObj == _passedGameItemObj)
        {
            _passedGameItemObj = null;
        }
    }
}
