using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System;

namespace Pelvetro.WPF {
  // The **Insert Image** action inserts an image into the document starting
  // at the cursor location. The image becomes active content in the document.
  // The maximum width allowed for the insertion is equal to the display width.
  //
  //   Parameters:
  //     fileName: the name of the file containing the image
  //
  //   Returns: true if the insertion succeeded, false otherwise.
  //

  public class InsertImageCommand : ActionCommandContainer
  {
    private readonly string imageFileName;
    private readonly DocumentModuleContent docContent;

    public InsertImageCommand(string imageFileName, DocumentModuleContent docContent) : base(ActionCommandType.AddImage, docContent.Container)
    {
      this.imageFileName = imageFileName;
      this.docContent = docContent;
    }

    public override void Execute()
    {
      // Only an active math expression can take the image. Otherwise the command is cancelled.
      if (docContent.ActiveContent is MathExpressionContent activeContent)
      {
#pragma warning disable CA1416 // This call site is reachable on all platforms, check may be needed
        // The file name must form an absolute URI. A relative path makes the Uri constructor
        // throw.
        BitmapSource image = new BitmapImage(new Uri(imageFileName));
#pragma warning restore CA1416 // This call site is reachable on all platforms
        // The image is held in the expression as base64 text, along with its width.
        MathOnlyObj newExpr = MathCommon.NewImage(ImageUtilities.ImageToBase64(image), image.Width);
        if (activeContent.SubExpr is not null)
        {
          MathLocation? location = null;
          ExpressionReplacement replacement = new(activeContent, newExpr, location)
          {
            NewEditMode = EditType.Expression
          };
          DocumentReplaceExpression docCommand = activeContent.GetReplaceExprCommand(replacement);
          docCommand.ShowsAutocomplete = AutocompleteSetting.Hide;  // Turn off forced autocomplete
          activeContent.ProcessCommand(docCommand);
          Status = ActionCommandStatus.Success;
        }
        else
        {
          Status = ActionCommandStatus.Cancelled;
        }
      }
      else
      {
        Status = ActionCommandStatus.Cancelled;
      }
    }
  }

  #region Positioned Content Commands

  // The **DocumentAddToContainer** command adds a positioned paint object to an expression container.
  public class DocumentAddToContainer : ActionCommandContainer
  {
    private readonly ExpressionContainer expressionContainer;
    private readonly int containerIndex;    // Where to insert the content in the container. -1 == at end.
    private readonly PositionedPaintObj content;

    public DocumentAddToContainer(PositionedPaintObj content, ExpressionContainer expressionContainer, int containerIndex = -1)
      : base(ActionCommandType.AddToContainer)
    {
      this.content = content;
      this.expressionContainer = expressionContainer;
      this.containerIndex = containerIndex;
    }

    public override void Execute()
    {
      // Any index outside 0 to Count - 1 appends, including the default -1 and Count itself.
      if (containerIndex >= 0 && containerIndex < expressionContainer.Count)
      {
        expressionContainer.Insert(containerIndex, content);
      }
      else
      {
        expressionContainer.Add(content);
      }
      Status = ActionCommandStatus.Success;
      // Undo is built only on the first execution, so repeated executions share it. It removes the
      // object wherever it ended up.
      if (Undo == null)
      {
        DocumentRemoveFromContainer removeCommand = new DocumentRemoveFromContainer(content, expressionContainer)
          { Container = Container, CommandSource = CommandSource };
        IActionCommand command = removeCommand;
        Undo = removeCommand;
      }
    }
  }

  // The **DocumentRemoveFromContainer** command removes a positioned paint object to an expression container.
  public class DocumentRemoveFromContainer : ActionCommandContainer
  {
    private readonly ExpressionContainer expressionContainer;
    private readonly PositionedPaintObj content;

    public DocumentRemoveFromContainer(PositionedPaintObj content, ExpressionContainer expressionContainer)
      : base(ActionCommandType.RemoveFromContainer)
    {
      this.content = content;
      this.expressionContainer = expressionContainer;
    }

    public override void Execute()
    {
      // Remove returns the position the object had, so undo can put it back in the same place.
      int containerIndex = expressionContainer.Remove(content);
      Status = ActionCommandStatus.Success;
      if (Undo == null)
      {
        DocumentAddToContainer addCommand = new DocumentAddToContainer(content, expressionContainer, containerIndex)
          { Container = Container, CommandSource = CommandSource, NewUndoGroup = NewUndoGroup };
        IActionCommand command = addCommand;
        Undo = addCommand;
      }
    }
  }

  // The **DocumentReplaceInContainer** command replaces a positioned paint object in an expression container.
  public class DocumentReplaceInContainer : ActionCommandContainer
  {
    private readonly ExpressionContainer expressionContainer;
    private readonly PositionedPaintObj currentContent;
    private readonly PositionedPaintObj replacementContent;

    public DocumentReplaceInContainer(PositionedPaintObj currentContent, PositionedPaintObj replacementContent, ExpressionContainer expressionContainer)
      : base(ActionCommandType.ReplaceInContainer)
    {
      this.currentContent = currentContent;
      this.replacementContent = replacementContent;
      this.expressionContainer = expressionContainer;
    }

    public override void Execute()
    {
      // A null replacement leaves the container unchanged and reports Error.
      if (replacementContent != null)
      {
        // The replacement takes the removed object's position. Undo swaps the two objects back.
        int containerIndex = expressionContainer.Remove(currentContent);
        expressionContainer.Insert(containerIndex, replacementContent);
        Status = ActionCommandStatus.Success;
        if (Undo == null)
        {
          DocumentReplaceInContainer replaceCommand = new DocumentReplaceInContainer(replacementContent, currentContent, expressionContainer)
            { Container = Container, CommandSource = CommandSource, NewUndoGroup = NewUndoGroup };
          IActionCommand command = replaceCommand;
          Undo = replaceCommand;
        }
      }
      else
      {
        Status = ActionCommandStatus.Error;
      }
    }
  }

  // The **DocumentUpdateContainer** command changes the expression container and formatting parameters to the given values.
  //
  //   Parameters:
  //      expressionContainer the expression that goes inside the container. Should be a MathOnlyObj that is not a head.
  //      formattingExpression the formatting parameters made up of MathOnlyObj representing SymIntegers.
  public class DocumentUpdateContainer : ActionCommandContainer
  {
    private readonly ExpressionContainerContent containerContent;
    private readonly MathOnlyObj containerExpr;
    private readonly MathOnlyObj formattingExpression;

    public DocumentUpdateContainer(ExpressionContainerContent containerContent, MathOnlyObj containerExpr, MathOnlyObj formattingExpression)
      : base(ActionCommandType.UpdateContainer)
    {
      this.containerContent = containerContent;
      this.containerExpr = containerExpr;
      this.formattingExpression = formattingExpression;
    }

    public override void Execute()
    {
      // The current expression and formatting are captured before the update, so undo can restore
      // them.
      MathOnlyObj currentExpr = containerContent.ExprContainer.ContainerExpr;
      MathOnlyObj currentFormatting = containerContent.ExprContainer.Formatting.GetProcessExpr();
      containerContent.ExprContainer.UpdateExpression(containerExpr, formattingExpression);
      Status = ActionCommandStatus.Success;
      if (Undo == null)
      {
        DocumentUpdateContainer replaceCommand = new DocumentUpdateContainer(containerContent, currentExpr, currentFormatting)
          { Container = Container, CommandSource = CommandSource, NewUndoGroup = NewUndoGroup };
        IActionCommand command = replaceCommand;
        Undo = replaceCommand;
      }
    }
  }

  // The DocumentInsertPositionedContent inserts content at a given location in the current document.
  public class DocumentInsertPositionedContent : ActionCommandContainer
  {
    public PositionedContent Positioned { get; private set; }

    public DocumentInsertPositionedContent(PositionedContent positionedContent)
      : base(ActionCommandType.AddContent)
    {
      Positioned = positionedContent;
    }

    // Adds the positioned item to the active document.
    public override void Execute()
    {
      // Only a DocumentModule accepts positioned content. In any other container the command
      // cancels.
      if (Container.Member is DocumentModule document)
      {
        Positioned.SetRenderingChanged(true);     // Redraw content when it is added to document
        document.Add(Positioned.PositionedObject);
        if (Positioned.PositionedObject is SymExpression expr)
        {
          // Positioned cannot contain a TextString since it gets position even if it is not in the actual document.
          Controller.IndexManager.AddExprToIndexer(expr.MathExpr, Container);
        }
        Status = ActionCommandStatus.Success;
        if (Undo == null)
        {
          DocumentDeletePositionedContent deleteCommand = new DocumentDeletePositionedContent(Positioned) { Container = Container, CommandSource = CommandSource };
          IActionCommand command = deleteCommand;
          Undo = deleteCommand;
        }
      }
      else
      {
        Status = ActionCommandStatus.Cancelled;
      }
    }
  }

  // The **DocumentDeletePositionedContent** action removes a positioned paint object from the document.
  public class DocumentDeletePositionedContent : ActionCommandContainer
  {
    public PositionedContent PositionedContent { get; private set; }

    public DocumentDeletePositionedContent(PositionedContent positionedContent) : base(ActionCommandType.DeleteContent)
    {
      PositionedContent = positionedContent;
    }

    public override void Execute()
    {
      if (Container.Member is DocumentModule section)
      {
        DeleteContent(section, PositionedContent.PositionedObject);
        Status = ActionCommandStatus.Success;
        if (Undo == null)
        {
          DocumentInsertPositionedContent insertCommand = new DocumentInsertPositionedContent(PositionedContent) 
            { Container = Container, CommandSource = CommandSource, NewUndoGroup = NewUndoGroup };
          IActionCommand command = insertCommand;
          Undo = insertCommand;
        }
      }
      else
      {
        Status = ActionCommandStatus.Cancelled;
      }
    }

    // Delete the paint object from the document and remove any expressions in the
    // document index.
    private void DeleteContent(DocumentModule section, PositionedPaintObj positionedObj)
    {
      section.Remove(positionedObj);
      if (positionedObj is SymExpression expr)
      {
        // Positioned cannot contain a TextString since it gets position even if it is not in the actual document.
        Controller.IndexManager.DeleteExprFromIndexer(expr.MathExpr, Container);
      }
      else if (positionedObj is ExpressionContainer container)
      {
        foreach (var item in container)
        {
          DeleteContent(section, item);
        }
        container.Disconnect();
      }
    }
  }
  #endregion

  /// <summary>
  /// The base for commands that act on a set of paint objects, which ContentList exposes.
  /// </summary>
  public abstract class ExpressionListCommand : ActionCommandContainer
  {
    public ExpressionListCommand(ActionCommandType cmdType) : base(cmdType) { }

    public abstract IEnumerable<PaintObj> ContentList { get; }
  }

  // The **DocumentInsertExpressionList** command adds any number of SymExpressions to the end of the document.
  // The *DocumentDeleteExpressionList* action is the undo action for this action.
  public class DocumentInsertExpressionList : ExpressionListCommand
  {
    public List<MathExpressionContent> ExprList { get; private set; }

    public override IEnumerable<PaintObj> ContentList
    {
      get{ return ExprList.Select(item => item.HighlightExpression); }
    }

    public DocumentInsertExpressionList(List<MathExpressionContent> exprList) : base(ActionCommandType.InsertList)
    {
      ExprList = exprList;
    }

    /// <summary>
    /// Only SymExpression items are wrapped. Other positioned objects are left out of the list.
    /// </summary>
    public DocumentInsertExpressionList(IEnumerable<PositionedPaintObj> symContentList, ContentBase parentContent) : base(ActionCommandType.InsertList)
    {
      ExprList = new List<MathExpressionContent>();
      foreach (PositionedPaintObj item in symContentList)
      {
        if (item is SymExpression symExpr)
        {
          ExprList.Add(new MathExpressionContent(symExpr, parentContent));
        }
      }
    }

    public override void Execute()
    {
      if (Container.Member is DocumentModule section)
      {
        // All expressions are added in list order before any of them is indexed.
        foreach (MathExpressionContent item in ExprList)
        {
          section.Add(item.HighlightExpression);
        }
        // Don't add positioned text. Indexing is only for code which uses MathExpressions.
        foreach (SymExpression item in ContentList.Where(item => item is SymExpression).Cast<SymExpression>())
        {
          Controller.IndexManager.AddExprToIndexer(item.MathExpr, Container);
        }

        Status = ActionCommandStatus.Success;
        if (Undo == null)
        {
          // Undo removes exactly these content objects by reference.
          DocumentDeleteExpressionList deleteCommand = new DocumentDeleteExpressionList(ExprList) { CommandSource = CommandSource };
          IActionCommand command = deleteCommand;
          Undo = deleteCommand;
        }
      }
    }
  }

  // The **DocumentDeleteExpressionList** removes a list of expressions from the end of the document.
  // The *DocumentInsertExpressionList* action is the undo action for this action.
  public class DocumentDeleteExpressionList : ExpressionListCommand
  {
    public List<MathExpressionContent> ExprList { get; private set; }

    public override IEnumerable<PaintObj> ContentList
    {
      get { return ExprList.Select(item => item.HighlightExpression); }
    }

    public DocumentDeleteExpressionList(IEnumerable<MathExpressionContent> exprList) : base(ActionCommandType.DeleteList)
    {
      // The input is copied, so later changes to the caller's sequence do not affect this command
      // or its undo.
      ExprList = exprList.ToList();
    }

    public override void Execute()
    {
      if (Container.Member is DocumentModule section)
      {
        foreach (MathExpressionContent item in ExprList)
        {
          // Each listed expression is removed by reference, wherever it sits in the document.
          section.Remove(item.HighlightExpression);
        }
        foreach (SymExpression item in ContentList.Where(item => item is SymExpression).Cast<SymExpression>())
        {
          Controller.IndexManager.DeleteExprFromIndexer(item.MathExpr, Container);
        }

        Status = ActionCommandStatus.Success;
        if (Undo == null)
        {
          DocumentInsertExpressionList insertCommand = new DocumentInsertExpressionList(ExprList) { CommandSource = CommandSource };
          IActionCommand command = insertCommand;
          Undo = insertCommand;
        }
      }
      else
      {
        // Outside a DocumentModule this reports Error rather than Cancelled.
        Status = ActionCommandStatus.Error;
      }
    }
  }

  // The **DocumentInsertSpace** action adds vertical white space to the end of the document.
  public class DocumentInsertSpace : ExpressionListCommand
  {
    private readonly double SpaceAdded;
    private readonly List<PositionedContent> exprList;

    public override IEnumerable<PaintObj> ContentList
    {
      get { return exprList.Select(item => item.PositionedObject); }
    }

    public DocumentInsertSpace(List<PositionedContent> exprList, double spaceAdded) : base(ActionCommandType.InsertSpace)
    {
      this.exprList = exprList;
      this.SpaceAdded = spaceAdded;
    }
    
    /// <summary>
    /// Works on the given items directly and does not check the container's member.
    /// </summary>
    public override void Execute()
    {
      // Moves each item down by SpaceAdded and keeps its X and anchor corner. With Y at 120 and 30
      // added, Y becomes 150. A negative value moves items up.
      foreach (var item in exprList)
      {
        var paint = item.PositionedObject;
        paint.LocateAt(paint.X, paint.Y + SpaceAdded, paint.WhichCorner);
        item.RenderVisuals(RenderType.Background);   // Need AnyRenderType to move theRuleLine
      }
      Status = ActionCommandStatus.Success;
      if (Undo == null)
      {
        // Undo shifts the same items by the negated amount, for example -30 after 30.
        DocumentInsertSpace spaceCommand = new DocumentInsertSpace(exprList, -SpaceAdded) { CommandSource = CommandSource };
        IActionCommand command = spaceCommand;
        Undo = spaceCommand;
      }
    }
  }
}
