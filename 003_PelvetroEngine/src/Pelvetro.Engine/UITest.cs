/*
 * Registers the names used by UI tests, covering document actions, input events and editor
 * commands, under the "UITest" namespace. Their Ids are kept as public static fields. SetupNames
 * stores the shared name list and then assigns every field. Until it runs, each field is 0 and the
 * private RegisterName would dereference a null list.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesUITest
{
  public static int ClearTimers;
  public static int Content;
  public static int CloseActive;
  public static int Copy;
  public static int GetActive;
  public static int GetTimers;
  public static int GetHighlight;
  public static int GetHighlightedExpr;
  public static int KeyDown;
  public static int PreviewKeyDown;
  public static int TextInput;
  public static int MouseClick;
  public static int MouseDoubleClick;
  public static int OpenDocumentModule;
  public static int OpenUnitTestModule;
  public static int OpenObjectModule;
  public static int SendCommand;
  public static int UITest;

  /// <summary>
  /// Command names, registered in the same "UITest" namespace as the action and event names above.
  /// </summary>
  public static int OkCommand;
  public static int CancelCommand;
  public static int UndoCommand;
  public static int RedoCommand;
  public static int DeleteCommand;

  /// <summary>
  /// Assigned only by SetupNames. The RegisterName helper relies on this order.
  /// </summary>
  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "UITest");

  /// <summary>
  /// Each field receives the Id returned for its own string. The list must be stored first because
  /// every RegisterName call uses it.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    ClearTimers = RegisterName("ClearTimers");
    CloseActive = RegisterName("CloseActive");
    Content = RegisterName("Content");
    Copy = RegisterName("Copy");
    GetActive = RegisterName("GetActive");
    GetTimers = RegisterName("GetTimers");
    GetHighlight = RegisterName("GetHighlight");
    GetHighlightedExpr = RegisterName("GetHighlightedExpr");
    KeyDown = RegisterName("KeyDown");
    PreviewKeyDown = RegisterName("PreviewKeyDown");
    TextInput = RegisterName("TextInput");
    MouseClick = RegisterName("MouseClick");
    MouseDoubleClick = RegisterName("MouseDoubleClick");
    OpenDocumentModule = RegisterName("OpenDocumentModule");
    OpenUnitTestModule = RegisterName("OpenUnitTestModule");
    OpenObjectModule = RegisterName("OpenObjectModule");
    SendCommand = RegisterName("SendCommand");
    UITest = RegisterName("UITest");
    OkCommand = RegisterName("OkCommand");
    CancelCommand = RegisterName("CancelCommand");
    UndoCommand = RegisterName("UndoCommand");
    RedoCommand = RegisterName("RedoCommand");
    DeleteCommand = RegisterName("DeleteCommand");
  }
}
}
