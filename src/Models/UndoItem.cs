/*
 * One entry of the undo panel: what to undo, the values the undo handler needs (paths, a backup
 * file) and the text shown for it.
 */
using System;
using System.Collections.Generic;

namespace SetACL_Studio.Models
{
    public class UndoItem
    {
        /// <param name="text">The text shown, with placeholders filled from textValues.</param>
        public UndoItem(UndoAction action, List<string> actionParams, string backupFile, string text, string[] textValues)
        {
            Action = action;
            ActionParams = actionParams;
            BackupFile = backupFile;
            Text = textValues == null ? text : String.Format(text, textValues);
        }

        public UndoAction Action { get; private set; }

        public List<string> ActionParams { get; private set; }

        public string BackupFile { get; private set; }

        public string Text { get; private set; }
    }
}
