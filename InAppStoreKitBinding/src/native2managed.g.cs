using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ObjCRuntime;
using Foundation;

namespace InAppStoreKitBinding {

	[Protocol]
	[Register ("ApiDefinition__InAppStoreKitBinding_IAPManagerDelegate", false)]
	[Model]
	public abstract class IAPManagerDelegate : NSObject, IIAPManagerDelegate {
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[Export ("init")]
		protected IAPManagerDelegate () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = false;
			InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected IAPManagerDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = false;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected internal IAPManagerDelegate (NativeHandle handle) : base (handle)
		{
			IsDirectBinding = false;
		}

		// -(void)didFetchProductInfoWithName:(NSString * _Nonnull)name id:(NSString * _Nonnull)id price:(NSString * _Nonnull)price __attribute__((swift_name("didFetchProductInfo(name:id:price:)")));
		[Export ("didFetchProductInfoWithName:id:price:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidFetchProductInfo (string name, string id, string price)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// -(void)didCompletePurchaseWithTransactionID:(NSString * _Nonnull)transactionID originalID:(NSString * _Nonnull)originalID productID:(NSString * _Nonnull)productID currencyCode:(NSString * _Nullable)currencyCode price:(NSString * _Nullable)price storefront:(NSString * _Nullable)storefront expiryDate:(NSString * _Nullable)expiryDate isAutoRenewing:(BOOL)isAutoRenewing __attribute__((swift_name("didCompletePurchase(transactionID:originalID:productID:currencyCode:price:storefront:expiryDate:isAutoRenewing:)")));
		[Export ("didCompletePurchaseWithTransactionID:originalID:productID:currencyCode:price:storefront:expiryDate:isAutoRenewing:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidCompletePurchase (string transactionID, string originalID, string productID, string currencyCode, string price, string storefront, string expiryDate, bool isAutoRenewing)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// -(void)didFinishRestoreWithSuccess:(BOOL)success __attribute__((swift_name("didFinishRestore(success:)")));
		[Export ("didFinishRestoreWithSuccess:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidFinishRestore (bool success)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// -(void)didCancelPurchaseWithProductID:(NSString * _Nonnull)productID __attribute__((swift_name("didCancelPurchase(productID:)")));
		[Export ("didCancelPurchaseWithProductID:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidCancelPurchase (string productID)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// -(void)didFailPurchaseWithProductID:(NSString * _Nonnull)productID error:(NSString * _Nonnull)error __attribute__((swift_name("didFailPurchase(productID:error:)")));
		[Export ("didFailPurchaseWithProductID:error:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidFailPurchase (string productID, string error)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// -(void)didCheckSubscriptionConflict:(BOOL)isConflict __attribute__((swift_name("didCheckSubscriptionConflict(isConflict:)")));
		[Export ("didCheckSubscriptionConflict:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void DidCheckSubscriptionConflict (bool isConflict)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}
}

namespace ObjCRuntime {

	[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
	internal static partial class Trampolines {
		internal static partial class SDActionArity1V0 {
			[Preserve (Conditional = true), UnmanagedCallersOnly, UserDelegateType (typeof (Action<bool>))]
			internal static void Invoke (IntPtr block, byte obj)
			{
				var del = BlockLiteral.GetTarget<Action<bool>> (block);
				if (del is not null) {
					del (obj != 0);
				}
			}

			internal static BlockLiteral CreateNullableBlock (Action<bool>? callback)
			{
				if (callback is null)
					return default;
				return CreateBlock (callback);
			}
		}

		internal sealed class NIDActionArity1V0 : TrampolineBlockBase {
			DActionArity1V0? invoker;

			[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity1V0 (BlockLiteral* block)
					: base (block)
			{
				invoker = block->GetDelegateForBlock<DActionArity1V0> ();
			}

			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
			public static unsafe Action<bool>? Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = (Action<bool>?) (Delegate?) TrampolineBlockBase.GetExistingManagedDelegate (block);
				if (del is not null)
					return del;
				return new NIDActionArity1V0 ((BlockLiteral*) block).Invoke;
			}

			[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
			void Invoke (bool obj)
			{
				invoker!(BlockPointer, (byte) (obj ? 1 : 0));
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<bool>))]
		internal delegate void DActionArity1V0 (nint block, byte obj);
	}
}
