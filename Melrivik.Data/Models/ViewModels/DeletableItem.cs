/*
 * Base for list items that can ask to be removed. DeleteCommand is created on first access and
 * then reused, and it publishes a DeleteItemMessage carrying this item and its id. Subscribers do
 * the actual deletion.
 */
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class DeletableItem : MvxViewModel
    {
        private readonly Guid _id;
        protected readonly IMvxMessenger _messenger;

        private IMvxCommand _deleteCommand;

        public DeletableItem(Guid id, IMvxMessenger messenger)
        {
            _id = id;
            _messenger = messenger;
        }

        public IMvxCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new DeleteItemMessage(this, _id));
        }));
    }
}
