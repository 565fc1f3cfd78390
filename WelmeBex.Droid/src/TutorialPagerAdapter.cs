/*
 * Supplies the pages of a tutorial ViewPager from a list of PagerTabModel entries. Each page is
 * built by inflating a layout and filling its title, two text blocks and an optional image. The
 * image is looked up by name in two parallel tables and decoded at reduced size. When a page is
 * discarded, its bitmap is recycled and its view is removed.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelmeBex.ViewModels;
using System.Collections.Generic;

namespace WelmeBex.Droid
{
    public class TutorialPagerAdapter : PagerAdapter
    {

        Context _context;
        List<PagerTabModel> _pageDatas = null;

        /// <summary>
        /// Parallel to ImageId: the name at index i maps to the drawable at the same index, so both
        /// arrays must keep the same order and length.
        /// </summary>
        string[] ImageName = {
                              "T11", "T12", "T13", "T14", "T15",
                              "T21",
                              "T31", "T32", "T33", "T34", "T35", "T36", "T37",
                              "T41",
                              "T51",
                              "T61", "T62", "T63",
                              "T71", "T71_jp", "T71_cn",
                              "T81", "T82", "T83",
                              "T92"};

        int[] ImageId = { 
                        Resource.Drawable.T11, Resource.Drawable.T12, Resource.Drawable.T13, Resource.Drawable.T14, Resource.Drawable.T15,
                        Resource.Drawable.T21,
                        Resource.Drawable.T31, Resource.Drawable.T32, Resource.Drawable.T33, Resource.Drawable.T34, Resource.Drawable.T35, Resource.Drawable.T36, Resource.Drawable.T37,
                        Resource.Drawable.T41,
                        Resource.Drawable.T51,
                        Resource.Drawable.T61, Resource.Drawable.T62, Resource.Drawable.T63,
                        Resource.Drawable.T71, Resource.Drawable.T71_jp, Resource.Drawable.T71_cn,
                        Resource.Drawable.T81, Resource.Drawable.T82, Resource.Drawable.T83,
                        Resource.Drawable.T92};



        public TutorialPagerAdapter(Context context, List<PagerTabModel> data)
        {
            _context = context;
            _pageDatas = data;
        }

        public void SetPageDatas(List<PagerTabModel> data)
        {
            _pageDatas = data;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// 表示すべき要素数
        /// </summary>
        public override int Count
        {
            get
            {
                if (_pageDatas != null) return _pageDatas.Count;
                return 0;
                
            }
                
        }

        //ビューが引数objectValueのオブジェクトに関連付けられているかどうか
        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            //viewがobjectValueと同じオブジェクトならtrue
            return view == objectValue;
        }

        //DestroyItemで渡される値objectValueからリストのポジションIDを返す
        //基本はPOSITION_UNCHANGED
        //PagerTabStripなどで挿入・削除を伴う手刀を行うにはPOSITION_NONE
        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            // Returning PositionNone makes the ViewPager destroy and recreate every page after
            // NotifyDataSetChanged, so SetPageDatas refreshes pages that are already shown.
            return PositionNone;
        }


        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            View view = View.Inflate(_context, Resource.Layout.TutorialPagerView, null);
            TextView title = (TextView)view.FindViewById(Resource.Id.TypeNameLabel);
            TextView text = (TextView)view.FindViewById(Resource.Id.Text1);
            TextView text2 = (TextView)view.FindViewById(Resource.Id.Text2);
            ImageView image = (ImageView)view.FindViewById(Resource.Id.imageView1);

            // position comes from the ViewPager and is bounded by Count, so it indexes _pageDatas
            // directly.
            PagerTabModel model= _pageDatas[position];
            title.Text = model.Title;
            text.Text = model.TextSession1;
            text2.Text = model.TextSession2;
            

            // A null or empty image name hides the ImageView, so the page shows only text.
            if (string.IsNullOrEmpty(model.Image))
                image.Visibility = ViewStates.Gone;
            else
            {
               
                
                #region メモリのオーバー対策
                image.Visibility = ViewStates.Visible;
                // The bitmap is decoded from the name's resource id, downsampled toward at least
                // 200 by 200 pixels to limit memory use.
                image.SetImageBitmap(decodeBitmapFromResource(container.Context.Resources, getImageId(model.Image), 200, 200));
                #endregion
            }
            // The inflated view is both added to the container and returned as the page key, which
            // is what lets IsViewFromObject compare by identity and DestroyItem cast the key back
            // to a view.
            container.AddView(view);

            return view;
        }

        /// <summary>
        /// Linear search over ImageName; the first exact, case-sensitive match returns the drawable
        /// id at the same index.
        /// </summary>
        private int getImageId(string name) {

            for (int i = 0; i < ImageName.Length; i++) {

                if (ImageName[i].Equals(name))
                    return ImageId[i];
            }

            // Reached when no entry in ImageName matches.
            return 0;
        }

        /// <summary>
        /// Two passes: the first, with InJustDecodeBounds, reads only the image size into options;
        /// the second decodes pixels using the sample size computed from that size.
        /// </summary>
        public static Android.Graphics.Bitmap decodeBitmapFromResource(Android.Content.Res.Resources res, int resId, int reqWidth, int reqHeight)
        {
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            Android.Graphics.BitmapFactory.DecodeResource(res, resId, options);

            options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);

            options.InJustDecodeBounds = false;
            return Android.Graphics.BitmapFactory.DecodeResource(res, resId, options);
        }

        /// <summary>
        /// Doubles the sample size while both halved dimensions, divided by it, still reach the
        /// request. Example: an 800 by 1000 image with a 200 by 200 request gives halves of 400 and
        /// 500; factor 2 passes (200, 250), factor 4 fails (100, 125), so it returns 4 and decodes
        /// to 200 by 250.
        /// </summary>
        public static int calculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // An image that already fits within the request keeps a factor of 1.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }


        //ビューが不要になったときAndroidから呼ばれる（削除対象のビューはパラメータで渡される）
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            //ImageViewのBitmapを解放する
            ImageView iv = (ImageView)((ViewGroup)objectValue).FindViewById(Resource.Id.imageView1);
            #region
            // Recycling frees the bitmap's pixel memory right away rather than waiting for garbage
            // collection.
            if (iv.Drawable!=null && ((Android.Graphics.Drawables.BitmapDrawable)(iv.Drawable)).Bitmap!=null) {
                ((Android.Graphics.Drawables.BitmapDrawable)(iv.Drawable)).Bitmap.Recycle();
            }
            
            #endregion

            //リソースを解放しているViewGroupをコンテナから削除

            container.RemoveView((View)objectValue);


            objectValue = null;
        }




    }
}
