/*
 * Lets RecyclerView rows be swiped left or right to delete them, with dragging disabled; a swipe
 * runs the DeleteCommand of the row's bound item.
 */
using System;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Melrivik.Data.Models.ViewModels;
using MvvmCross.DroidX.RecyclerView;

namespace Melrivik.Droid.Common
{
    public class SwipeToDismissTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        public SwipeToDismissTouchHelperCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SwipeToDismissTouchHelperCallback() : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            // Assumes MvvmCross view holders whose DataContext is a DeletableItem; any other
            // holder or item type throws an invalid cast here.
            var holder = (MvxRecyclerViewHolder)viewHolder;
            var dataContext = (DeletableItem)holder.DataContext;
            dataContext.DeleteCommand.Execute();
        }
    }
}
